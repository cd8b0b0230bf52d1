/*
 * Drives an air conditioner model in a Unity scene. Switching it on or off tilts a set of child
 * fan blades with an eased animation. It also keeps an on/off flag, an Auto/Cool/Heat mode and a
 * bounded integer temperature, and shows them on TextMeshPro and Image UI elements. Commands
 * arrive through ExecuteCommand from the CommandRouter it registers with in Start, or from the
 * F9–F12 keys in Update; both paths call the same private toggles, which change state first and
 * then refresh the UI. Awake must run InitializeFanBlades before ResetDevice so the blades' rest
 * angles are captured before reset writes them back.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AirConditionerController : BaseDeviceController
{
    [Header("❄️ 空调扇叶配置")]
    [Tooltip("空调扇叶的父物体(挂载archmodels_007-011的根节点)")]
    public Transform fanBladesParent;

    [Header("📊 空调UI显示组件【必配】")]
    public TextMeshProUGUI temperatureText; // 温度显示文本（封面第二张）
    public Image powerIcon;                 // 空调开关图标（封面第一张，高亮显示）
    public Image heatIcon;                  // 制热图标（高亮显示）
    public Image coolIcon;                  // 制冷图标（高亮显示）
    public Image autoIcon;                  // 自动图标（高亮显示）

    [Header("🔧 旋转参数配置【核心】")]
    [Tooltip("空调开启时扇叶X轴目标角度")]
    public float fanOpenTargetXAngle = -80f;
    [Tooltip("扇叶转动动画时长（秒），推荐0.6-0.8，最贴合真实空调")]
    public float fanRotateDuration = 0.7f;

    // 图标颜色配置
    [Header("🎨 图标颜色配置")]
    public Color iconNormalColor = Color.white; // 未高亮色（白）
    public Color powerOnColor = new Color(0f, 1f, 0.9467f); // 开关开启色（#00FFF1）
    public Color modeHighlightColor = new Color(0f, 1f, 0.9467f); // 当前模式高亮色（同开启色）

    // 温度参数配置
    [Header("🌡️ 温度参数配置")]
    public int defaultTemperature = 26; // 开机默认温度
    /// <summary>
    /// Inclusive bounds for currentTemperature: with the defaults TemperatureAdd stops at 30 and
    /// TemperatureReduce at 16, while defaultTemperature itself is assigned without being checked
    /// against them.
    /// </summary>
    public int maxTemperature = 30;     // 最高温度
    public int minTemperature = 16;     // 最低温度

    // 私有变量（业务逻辑）
    private List<FanBladeData> fanBladesData = new List<FanBladeData>();
    private enum AirMode { Auto, Cool, Heat }
    private AirMode currentMode;
    /// <summary>
    /// Seconds since the last toggle; zeroed on each toggle and by ResetDevice, and advanced only
    /// while isRotating is true.
    /// </summary>
    private float fanRotateTimer;
    private bool isRotating;
    private bool isAirConditionerOn;
    private int currentTemperature;

    /// <summary>
    /// Pairs a blade transform with the local Euler angles it had at startup, which serve both as
    /// the closed pose and as what ResetDevice restores.
    /// </summary>
    private struct FanBladeData
    {
        public Transform trans;
        public Vector3 initEuler;
    }

    private void Awake()
    {
        deviceType = "airconditioner";
        Debug.Log($"[{deviceName}] 初始化空调控制器");
        currentTemperature = defaultTemperature;
        currentMode = AirMode.Auto;
        InitializeFanBlades();
        // Runs after blade lookup so the blades snap to their captured rest angles and the UI
        // starts in the off state, with the unit off, at default temperature, in Auto mode.
        ResetDevice();
    }

    private void Start()
    {
        if (CommandRouter.Instance != null)
        {
            // Registration happens in Start, after every Awake, so the deviceType set in Awake is
            // the key; OnDestroy removes the same key.
            CommandRouter.Instance.RegisterController(deviceType, this);
            Debug.Log($"[{deviceName}] 成功注册指令路由");
        }
        else
        {
            Debug.LogError($"[{deviceName}] 警告：未找到CommandRouter实例");
        }
    }

    private void OnDestroy()
    {
        if (CommandRouter.Instance != null)
        {
            CommandRouter.Instance.UnregisterController(deviceType);
        }
    }

    private void OnDrawGizmosSelected()
    {
        // The list is filled only by InitializeFanBlades, so nothing is drawn until that has run;
        // spheres are cyan while on and gray while off.
        if (fanBladesData.Count > 0)
        {
            Gizmos.color = isAirConditionerOn ? Color.cyan : Color.gray;
            foreach (var blade in fanBladesData)
            {
                if (blade.trans != null)
                {
                    Gizmos.DrawSphere(blade.trans.position, 0.08f);
                }
            }
        }
    }

    private void Update()
    {
        // 扇叶平滑旋转动画
        if (isRotating)
        {
            // The animation advances only on frames after a toggle; once its progress reaches 1
            // the flag clears and the blades are left alone.
            UpdateFanSmoothRotate();
        }

        // 键盘测试快捷键
        if (Input.GetKeyDown(KeyCode.F9)) ToggleAirConditioner();
        if (Input.GetKeyDown(KeyCode.F10)) TemperatureAdd();
        if (Input.GetKeyDown(KeyCode.F11)) TemperatureReduce();
        if (Input.GetKeyDown(KeyCode.F12)) ToggleAirMode();
    }

    /// <summary>
    /// 初始化扇叶组件
    /// </summary>
    private void InitializeFanBlades()
    {
        if (fanBladesParent == null)
        {
            Debug.LogError($"[{deviceName}] 错误：未挂载扇叶父物体！请将AirConditioner拖入Fan Blades Parent");
            return;
        }

        // Clearing first keeps a repeated call from adding duplicate entries.
        fanBladesData.Clear();
        // Blades are looked up by these exact child names with Transform.Find; each missing one is
        // logged and skipped, so the list may hold fewer than five entries.
        string[] fanNames = { "archmodels_007", "archmodels_008", "archmodels_009", "archmodels_010", "archmodels_011" };
        foreach (var name in fanNames)
        {
            Transform bladeTrans = fanBladesParent.Find(name);
            if (bladeTrans != null)
            {
                // The current local rotation is captured as the rest pose before any animation has
                // moved the blade.
                fanBladesData.Add(new FanBladeData
                {
                    trans = bladeTrans,
                    initEuler = bladeTrans.localEulerAngles
                });
                Debug.Log($"[{deviceName}] ✔ 成功加载扇叶：{name}");
            }
            else
            {
                Debug.LogError($"[{deviceName}] ❌ 未找到扇叶物体：{name}");
            }
        }
    }

    /// <summary>
    /// 空调开关切换（带动画+UI同步）
    /// </summary>
    private void ToggleAirConditioner()
    {
        // Without blades the toggle is refused entirely, so the power flag and UI stay as they
        // were; ExecuteCommand reports this case as an error.
        if (fanBladesData.Count == 0)
        {
            Debug.LogWarning($"[{deviceName}] 扇叶未加载，忽略开关指令");
            return;
        }

        isAirConditionerOn = !isAirConditionerOn;
        // Restarting the timer makes a toggle during an unfinished sweep begin a fresh sweep
        // toward the new target from wherever the blades are now.
        fanRotateTimer = 0f;
        isRotating = true;

        UpdateAirConditionerUI(); // 同步UI显示
    }

    /// <summary>
    /// 扇叶平滑旋转（最贴合真实空调官方UI）
    /// </summary>
    private void UpdateFanSmoothRotate()
    {
        fanRotateTimer += Time.deltaTime;
        float progress = Mathf.Clamp01(fanRotateTimer / fanRotateDuration);
        float smoothProgress = Mathf.SmoothStep(0f, 1f, progress); // SmoothStep贴合空调启停物理手感

        foreach (var blade in fanBladesData)
        {
            if (blade.trans == null) continue;
            float targetX = isAirConditionerOn ? fanOpenTargetXAngle : blade.initEuler.x;
            float currX = blade.trans.localEulerAngles.x;
            // Each frame interpolates from the blade's current angle, not its start angle, by the
            // eased fraction, so motion is front-loaded and the blade lands exactly on targetX
            // when smoothProgress reaches 1; LerpAngle takes the shorter way round, so -80 and 280
            // give the same pose.
            float nextX = Mathf.LerpAngle(currX, targetX, smoothProgress);
            blade.trans.localEulerAngles = new Vector3(
                nextX,
                blade.trans.localEulerAngles.y,
                blade.trans.localEulerAngles.z
            );
        }

        // 动画完成
        if (progress >= 1f)
        {
            // Completion is judged on the unsmoothed progress, which Clamp01 caps at 1, so the
            // final frame places every blade on its target.
            isRotating = false;
            Debug.Log($"[{deviceName}] 扇叶旋转动画完成 | 空调状态：{(isAirConditionerOn ? "开启" : "关闭")}");
        }
    }

    /// <summary>
    /// 切换运行模式（Auto→Cool→Heat→Auto循环）
    /// </summary>
    private void ToggleAirMode()
    {
        // Mode changes are ignored while off; ExecuteCommand then reports an error but still
        // echoes the unchanged mode.
        if (!isAirConditionerOn)
        {
            Debug.LogWarning($"[{deviceName}] 空调未开启，无法切换模式");
            return;
        }

        // 模式循环切换
        currentMode = currentMode switch
        {
            AirMode.Auto => AirMode.Cool,
            AirMode.Cool => AirMode.Heat,
            AirMode.Heat => AirMode.Auto,
            _ => AirMode.Auto
        };

        // 更新模式高亮UI
        UpdateModeHighlight();
        UpdateStatus($"模式切换为：{currentMode}");
    }

    /// <summary>
    /// 模式图标高亮切换（仅当前模式高亮，其他白色）
    /// </summary>
    private void UpdateModeHighlight()
    {
        // 先重置所有模式图标为白色
        SetIconColor(autoIcon, iconNormalColor);
        SetIconColor(coolIcon, iconNormalColor);
        SetIconColor(heatIcon, iconNormalColor);

        // 高亮当前模式图标
        switch (currentMode)
        {
            // After the reset above, exactly one of the three icons ends up in modeHighlightColor.
            case AirMode.Auto:
                SetIconColor(autoIcon, modeHighlightColor);
                break;
            case AirMode.Cool:
                SetIconColor(coolIcon, modeHighlightColor);
                break;
            case AirMode.Heat:
                SetIconColor(heatIcon, modeHighlightColor);
                break;
        }
    }

    /// <summary>
    /// 安全设置图标颜色
    /// </summary>
    private void SetIconColor(Image icon, Color targetColor)
    {
        // Null icons are skipped, and the color is written only when it differs from the current
        // one.
        if (icon != null && icon.color != targetColor)
        {
            icon.color = targetColor;
        }
    }

    /// <summary>
    /// 温度上调（每次+1，上限可配置）
    /// </summary>
    private void TemperatureAdd()
    {
        if (!isAirConditionerOn) return;

        // At the cap nothing changes and no status is logged, yet ExecuteCommand still reports
        // success because the unit is on; at 30 a temp_up reply reads 温度：30℃.
        if (currentTemperature < maxTemperature)
        {
            currentTemperature++;
            SetTemperatureText();
            UpdateStatus($"温度上调至 {currentTemperature}℃");
        }
    }

    /// <summary>
    /// 温度下调（每次-1，下限可配置）
    /// </summary>
    private void TemperatureReduce()
    {
        if (!isAirConditionerOn) return;

        // Mirrors TemperatureAdd: at 16 the value stays where it is.
        if (currentTemperature > minTemperature)
        {
            currentTemperature--;
            SetTemperatureText();
            UpdateStatus($"温度下调至 {currentTemperature}℃");
        }
    }

    /// <summary>
    /// 更新温度文本显示（符合封面第二张样式）
    /// </summary>
    private void SetTemperatureText()
    {
        if (temperatureText != null)
        {
            temperatureText.text = $"{currentTemperature}℃"; // 仅保留数值+℃，贴合空调UI
        }
    }

    /// <summary>
    /// 空调核心UI同步
    /// </summary>
    private void UpdateAirConditionerUI()
    {
        // 1. 开关图标高亮（开=#00FFF1，关=白）
        SetIconColor(powerIcon, isAirConditionerOn ? powerOnColor : iconNormalColor);

        // 2. 温度文本：开机显示，关闭隐藏（无残留）
        if (temperatureText != null)
        {
            // The text object is shown only while on; its value is rewritten even when hidden, so
            // it is current the next time it appears.
            temperatureText.gameObject.SetActive(isAirConditionerOn);
            SetTemperatureText(); // 更新最新温度
        }

        // 3. 模式图标：开启显示（带高亮），关闭隐藏（无残留）
        bool modeIconsActive = isAirConditionerOn;
        SetIconActive(autoIcon, modeIconsActive);
        SetIconActive(coolIcon, modeIconsActive);
        SetIconActive(heatIcon, modeIconsActive);
        // The highlight is refreshed only when on because the mode icons are hidden otherwise; the
        // stored mode survives switching off and back on.
        if (isAirConditionerOn) UpdateModeHighlight(); // 开启时更新高亮

        // 4. 状态提示
        UpdateStatus(isAirConditionerOn
            ? $"空调开启 | {currentMode} | {currentTemperature}℃"
            : "空调关闭");
    }

    /// <summary>
    /// 安全设置图标显示/隐藏
    /// </summary>
    private void SetIconActive(Image icon, bool active)
    {
        if (icon != null && icon.gameObject.activeSelf != active)
        {
            icon.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// 指令执行入口
    /// </summary>
    public override void ExecuteCommand(DeviceCommand command)
    {
        if (command == null || string.IsNullOrEmpty(command.command))
        {
            SendResponse("error", "无效指令，指令为空");
            return;
        }

        // Lower-casing makes command names case-insensitive, so TEMP_UP matches temp_up.
        string cmd = command.command.ToLower();
        bool isSuccess = true;
        string msg = "";

        // Any exception from the handlers becomes an error reply instead of escaping to the
        // caller.
        try
        {
            switch (cmd)
            {
                // 指令1：空调开关切换
                case "toggle_air_conditioner":
                    ToggleAirConditioner();
                    // Success here means blades existed; msg reflects the power flag after the
                    // toggle attempt.
                    isSuccess = fanBladesData.Count > 0;
                    msg = isAirConditionerOn ? "空调已开启" : "空调已关闭";
                    break;

                // 指令2：运行模式切换
                case "toggle_air_mode":
                    ToggleAirMode();
                    isSuccess = isAirConditionerOn;
                    msg = $"当前模式：{currentMode}";
                    break;

                // 指令3：温度上调
                case "temp_up":
                    TemperatureAdd();
                    isSuccess = isAirConditionerOn;
                    msg = $"温度：{currentTemperature}℃";
                    break;

                // 指令4：温度下调
                case "temp_down":
                    TemperatureReduce();
                    isSuccess = isAirConditionerOn;
                    msg = $"温度：{currentTemperature}℃";
                    break;

                // 兜底
                default:
                    isSuccess = false;
                    msg = $"不支持的指令：{cmd}";
                    break;
            }
        }
        catch (System.Exception e)
        {
            isSuccess = false;
            msg = $"指令执行失败：{e.Message}";
            Debug.LogError(msg);
        }

        // Exactly one response is sent per call, including for unknown command names.
        SendResponse(isSuccess ? "success" : "error", msg);
    }

    /// <summary>
    /// 获取设备实时状态
    /// </summary>
    public override string GetCurrentStatus()
    {
        // Matches the "on" status text built in UpdateAirConditionerUI, prefixed with deviceName.
        return $"{deviceName} - {(isAirConditionerOn ? $"开启 | {currentMode} | {currentTemperature}℃" : "关闭状态")}";
    }

    /// <summary>
    /// 设备重置（恢复初始UI+参数）
    /// </summary>
    public override void ResetDevice()
    {
        // 重置核心业务参数
        isAirConditionerOn = false;
        currentTemperature = defaultTemperature;
        currentMode = AirMode.Auto;
        isRotating = false;
        fanRotateTimer = 0f;

        // 重置扇叶位置
        foreach (var blade in fanBladesData)
        {
            if (blade.trans != null)
            {
                // Blades jump straight to their rest angles with no animation, and isRotating,
                // already cleared above, keeps a sweep in progress from moving them afterwards.
                blade.trans.localEulerAngles = blade.initEuler;
            }
        }

        // 重置UI（隐藏温度/模式，全白状态）
        UpdateAirConditionerUI();
    }

    /// <summary>
    /// 发送指令响应
    /// </summary>
    private void SendResponse(string status, string message)
    {
        // Without a NetworkManager the reply is only logged, so commands still run offline.
        if (NetworkManager.Instance != null)
        {
            NetworkManager.Instance.SendResponse(status, $"[{deviceName}] {message}");
        }
        else
        {
            Debug.Log($"[{deviceName}] 响应：{status} → {message}");
        }
    }

    /// <summary>
    /// 状态日志输出
    /// </summary>
    private void UpdateStatus(string msg)
    {
        Debug.Log($"[{deviceName}] {msg}");
    }
}
