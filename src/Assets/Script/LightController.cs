/*
 * Switches a group of spot lights and one ceiling light found by name under downlightsMainParent.
 * Each switch enables or disables the Light component and swaps one slot of the renderer's shared
 * materials between lightOnMaterial and lightOffMaterial. Awake finds and caches the components
 * and turns everything off; Start registers with CommandRouter under "light". ExecuteCommand maps
 * four toggle commands onto ToggleCeilingLight and onto three spot groups (light 1, light 2,
 * lights 3 and 4), then replies with the new state. F11 and F12 toggle the 3–4 group and the
 * ceiling light from the keyboard.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightController : BaseDeviceController
{
    [Header("💡 灯组配置")]
    public Transform downlightsMainParent; // 唯一需要拖的核心字段

    // 筒灯状态
    private bool areSpotLightsOn = false;
    // 吸顶灯状态
    private bool isCeilingLightOn = false;

    // 材质配置（通用）
    public Material lightOnMaterial;
    /// <summary>
    /// Toggles swap materials only when both are assigned; ResetDevice needs only lightOffMaterial.
    /// </summary>
    public Material lightOffMaterial;

    // 通过路径获取的子物体引用

    [Header("⚙️ 材质索引映射")]
    // 材质位置索引
    public int spotLightMaterialIndex = 0;
    /// <summary>
    /// Awake overwrites both indices with 0 and 1, so inspector values have no effect.
    /// </summary>
    public int ceilingLightMaterialIndex = 1;
    /// <summary>
    /// Holds the SpotLight1..4 objects that were found, in that order. If one is missing, later
    /// lights shift down: without SpotLight2 the list is 1, 3, 4, index 1 drives SpotLight3, and
    /// the 3–4 group drives only SpotLight4.
    /// </summary>
    private List<GameObject> spotLightRoots = new List<GameObject>();
    private GameObject ceilingLightRoot;

    // 性能优化：缓存组件引用
    private Dictionary<GameObject, Light> lightCache = new Dictionary<GameObject, Light>();
    private Dictionary<GameObject, Renderer> rendererCache = new Dictionary<GameObject, Renderer>();

    private void Awake()
    {
        // Everything is set up in Awake, so the lights are found and switched off before Start
        // registers the controller.
        deviceType = "light";
        spotLightMaterialIndex = 0;
        ceilingLightMaterialIndex = 1;

        InitializeLights();
        ResetDevice();
    }

    private void Start()
    {
        if (CommandRouter.Instance != null)
        {
            // Registration waits until Start, so it happens after Awake has set deviceType, which
            // is the router key.
            CommandRouter.Instance.RegisterController(deviceType, this);
            LogAction("成功注册到CommandRouter");
        }
        else
        {
            Debug.LogError($"[{deviceName}] CommandRouter.Instance为空！");
        }
    }

    private void OnDestroy()
    {
        if (CommandRouter.Instance != null)
        {
            CommandRouter.Instance.UnregisterController(deviceType);
        }
    }

    // 查找SpotLight1~4和CeilingLight子物体并缓存组件
    private void InitializeLights()
    {
        // Without a parent the lists stay empty and every toggle returns early.
        if (downlightsMainParent == null)
        {
            Debug.LogError($"[{deviceName}] 未设置Downlights_Main父物体！", this);
            return;
        }

        // 清空之前的缓存（重新初始化时）
        spotLightRoots.Clear();
        // Clearing first lets a repeated call rebuild the lists without duplicates.
        lightCache.Clear();
        rendererCache.Clear();

        // 循环查找4个Spot子物体
        for (int i = 1; i <= 4; i++)
        {
            // Transform.Find with a plain name searches direct children only; ?. yields null for a
            // missing light, and that light is skipped.
            GameObject spot = downlightsMainParent.Find($"SpotLight{i}")?.gameObject;
            if (spot != null)
            {
                spotLightRoots.Add(spot);

                // 缓存这个GameObject上的Light组件（包括子物体）
                if (!lightCache.ContainsKey(spot))
                {
                    // The true argument includes inactive children, so a Light on a disabled child
                    // is still cached.
                    Light light = spot.GetComponentInChildren<Light>(true);
                    if (light != null) lightCache.Add(spot, light);
                }

                if (!rendererCache.ContainsKey(spot))
                {
                    Renderer renderer = spot.GetComponent<Renderer>();
                    if (renderer != null) rendererCache.Add(spot, renderer);
                }
            }
        }

        // 查找吸顶灯
        ceilingLightRoot = downlightsMainParent.Find("CeilingLight")?.gameObject;

        if (ceilingLightRoot != null)
        {
            if (!lightCache.ContainsKey(ceilingLightRoot))
            {
                Light light = ceilingLightRoot.GetComponentInChildren<Light>(true);
                if (light != null)
                {
                    lightCache.Add(ceilingLightRoot, light);
                }
            }

            if (!rendererCache.ContainsKey(ceilingLightRoot))
            {
                Renderer renderer = ceilingLightRoot.GetComponent<Renderer>();
                if (renderer != null)
                {
                    rendererCache.Add(ceilingLightRoot, renderer);
                }
            }
        }
    }

    // 筒灯分组操作函数
    // index 0：切换第1盏；index 1：切换第2盏；其他：切换第3、4盏


    bool isLight_1_On = false;
    /// <summary>
    /// isLight_3_On stands for SpotLight3 and SpotLight4 together.
    /// </summary>
    bool isLight_2_On = false;
    bool isLight_3_On = false;
    /// <summary>
    /// Trace: index 0 handles i = 0 and breaks; index 1 skips i = 0, handles i = 1 and breaks; any
    /// other index (3 from ExecuteCommand, 4 from F11) skips i = 0 and 1 and handles i = 2 and 3.
    /// </summary>
    private void ToggleSpotLights(int index = 4)
    {
        if (spotLightRoots.Count == 0)
        {
            // With no spots found, no group flag is flipped.
            return;
        }

        // 1. 状态切换逻辑
        bool targetState = false;

        // 2. 分组状态切换
        if (index == 0)
        {
            isLight_1_On = !isLight_1_On;
            targetState = isLight_1_On;
        }
        else if (index == 1)
        {
            isLight_2_On = !isLight_2_On;
            targetState = isLight_2_On;
        }
        else
        {
            isLight_3_On = !isLight_3_On;
            targetState = isLight_3_On;
        }
        // 任一分组开着，筒灯组即为开启
        areSpotLightsOn = isLight_1_On || isLight_2_On || isLight_3_On;

        // 3. 遍历操作
        for (int i = 0; i < spotLightRoots.Count; i++)
        {
            GameObject spot = spotLightRoots[i];

            // --- 情况 1: 单独操作第1或第2盏 (index 0 或 1) ---
            if (i < 2 && i == index)
            {
                if (lightCache.TryGetValue(spot, out Light light))
                    light.enabled = targetState;

                if (rendererCache.TryGetValue(spot, out Renderer renderer) && lightOnMaterial && lightOffMaterial)
                {
                    // The sharedMaterials getter returns an array copy, so the changed slot only
                    // takes effect when the array is assigned back.
                    Material[] mats = renderer.sharedMaterials;
                    // If the renderer has too few material slots, the material is left unchanged
                    // while the Light is still switched.
                    if (mats != null && mats.Length > spotLightMaterialIndex)
                    {
                        mats[spotLightMaterialIndex] = targetState ? lightOnMaterial : lightOffMaterial;
                        renderer.sharedMaterials = mats;
                    }
                }
                break; // 特殊灯处理完即退出
            }

            // --- 情况 2: 第3、4盏 (i 为 2, 3) ---
            if (i >= 2)
            {
                // 灯光开关
                if (lightCache.TryGetValue(spot, out Light light))
                    light.enabled = targetState;

                // 材质刷新
                if (rendererCache.TryGetValue(spot, out Renderer renderer) && lightOnMaterial && lightOffMaterial)
                {
                    Material[] mats = renderer.sharedMaterials;
                    if (mats != null && mats.Length > spotLightMaterialIndex)
                    {
                        mats[spotLightMaterialIndex] = targetState ? lightOnMaterial : lightOffMaterial;
                        renderer.sharedMaterials = mats;
                    }
                }
            }
        }

        // Reports the state of the group just toggled, not the combined areSpotLightsOn.
        UpdateStatus($"筒灯组{(targetState ? "开启" : "关闭")}");
    }
    
    
    // 吸顶灯操作函数 第二层
    private void ToggleCeilingLight()
    {
        if (ceilingLightRoot == null)
        {
            return;
        }

        isCeilingLightOn = !isCeilingLightOn;

        if (lightCache.TryGetValue(ceilingLightRoot, out Light light))
        {
            light.enabled = isCeilingLightOn;
        }


        // Same material swap as the spot lights, but at ceilingLightMaterialIndex.
        if (rendererCache.TryGetValue(ceilingLightRoot, out Renderer renderer) && lightOnMaterial && lightOffMaterial)
        {
            Material[] mats = renderer.sharedMaterials;
            if (mats != null && mats.Length > ceilingLightMaterialIndex)
            {
                mats[ceilingLightMaterialIndex] = isCeilingLightOn ? lightOnMaterial : lightOffMaterial;
                renderer.sharedMaterials = mats;
            }
        }

        UpdateStatus($"吸顶灯{(isCeilingLightOn ? "开启" : "关闭")}");
    }

    // 调用控制函数 第三层
    public override void ExecuteCommand(DeviceCommand command)
    {
        if (command == null || string.IsNullOrEmpty(command.command))
        {
            SendResponse("error", "无效命令格式");
            return;
        }

        // Lower-cased but not trimmed, so a command with surrounding spaces falls to default.
        string cmd = command.command.ToLower();
        bool success = false;
        string message = "";

        try
        {
            switch (cmd)
            {
                case "toggle_spot_lights_1":
                    ToggleSpotLights(0);
                    success = true;
                    // The message is built after the toggle, so it reports the new state.
                    message = $"筒灯组1已{(isLight_1_On ? "开启" : "关闭")}";

                    break;

                case "toggle_spot_lights_2":
                    ToggleSpotLights(1);
                    success = true;
                    message = $"筒灯组2已{(isLight_2_On ? "开启" : "关闭")}";
                    break;

                case "toggle_spot_lights_34":
                    // Any index other than 0 or 1 selects the 3–4 group; 3 is simply one such
                    // value.
                    ToggleSpotLights(3);
                    success = true;
                    message = $"筒灯组34已{(isLight_3_On ? "开启" : "关闭")}";

                    break;

                case "toggle_ceiling_light":
                    ToggleCeilingLight();
                    success = true;
                    message = $"吸顶灯已{(isCeilingLightOn ? "开启" : "关闭")}";
                    break;

                default:
                    // success stays false here, so the reply is sent as an error.
                    message = $"不支持的命令：{cmd}";
                    break;
            }
        }
        catch (System.Exception e)
        {
            message = "执行命令出错：" + e.Message;
            Debug.LogError(message);
        }

        // SendResponse现在来自父类BaseDeviceController
        SendResponse(success ? "success" : "error", message);
    }

    // GetCurrentStatus现在来自父类
    public override string GetCurrentStatus()
    {
        return $"{deviceName}：筒灯组{(areSpotLightsOn ? "开" : "关")} | 吸顶灯{(isCeilingLightOn ? "开" : "关")}";
    }

    // ResetDevice现在来自父类（基础版本）
    // 我们需要重写来添加灯光特定的逻辑
    public override void ResetDevice()
    {
        // Clears all group flags and turns every light off. In Awake this runs after
        // InitializeLights, so the caches are already filled.
        areSpotLightsOn = false;
        isCeilingLightOn = false;
        isLight_1_On = isLight_2_On = isLight_3_On = false;

        foreach (GameObject spot in spotLightRoots)
        {
            if (lightCache.TryGetValue(spot, out Light light))
            {
                light.enabled = false;
            }

            // Only the off material is needed here; the slot is written when the renderer has
            // enough material slots.
            if (rendererCache.TryGetValue(spot, out Renderer renderer) && lightOffMaterial != null)
            {
                Material[] mats = renderer.sharedMaterials;
                if (mats != null && mats.Length > spotLightMaterialIndex)
                {
                    mats[spotLightMaterialIndex] = lightOffMaterial;
                }
                renderer.sharedMaterials = mats;
            }
        }

        if (ceilingLightRoot != null)
        {
            if (lightCache.TryGetValue(ceilingLightRoot, out Light light))
            {
                light.enabled = false;
            }

            if (rendererCache.TryGetValue(ceilingLightRoot, out Renderer renderer) && lightOffMaterial != null)
            {
                Material[] mats = renderer.sharedMaterials;
                if (mats != null && mats.Length > ceilingLightMaterialIndex)
                {
                    mats[ceilingLightMaterialIndex] = lightOffMaterial;
                }
                renderer.sharedMaterials = mats;
            }
        }

        UpdateStatus("设备已重置（所有灯关闭）");
    }

    // 可选：添加一个Update方法用于测试
    private void Update()
    {
        // 测试用：按F11键切换筒灯
        if (Input.GetKeyDown(KeyCode.F11))
        {
            ToggleSpotLights(4);
        }

        // 测试用：按F12键切换吸顶灯
        if (Input.GetKeyDown(KeyCode.F12))
        {
            ToggleCeilingLight();
        }
    }

    // 编辑器可视化
    private void OnDrawGizmosSelected()
    {
        if (spotLightRoots.Count > 0)
        {
            // Spot markers share one colour taken from the combined flag, so a single lit group
            // turns all of them yellow.
            Gizmos.color = areSpotLightsOn ? Color.yellow : Color.gray;

            foreach (GameObject spot in spotLightRoots)
            {
                if (spot != null)
                {
                    // 在Spot位置画小圆点
                    Gizmos.DrawSphere(spot.transform.position, 0.1f);
                }
            }
        }

        // 显示吸顶灯状态
        if (ceilingLightRoot != null)
        {
            Gizmos.color = isCeilingLightOn ? Color.cyan : Color.gray;
            Gizmos.DrawSphere(ceilingLightRoot.transform.position, 0.15f);
        }
    }

}
