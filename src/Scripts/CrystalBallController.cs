/*
 * Maps a 0–100 score, received as a set_score command, onto a crystal ball's look. The score is
 * clamped, stored and converted to a 0–1 focusValue. Update reads that value every frame to set
 * the material's metallic, roughness, emission, alpha and texture scroll, the particles' rate,
 * speed and color, and the object's scale and bobbing height. A slider and a text element display
 * the score. Awake prepares the UI; Start records the base transform, caches the particle modules
 * and registers with CommandRouter; Update does nothing while crystalMat is unassigned. Only
 * ExecuteCommand and ResetDevice change focusValue.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 水晶球控制器（仅保留分数指令控制 + Screen Space UI组件）
/// 分数范围：0-100分，直接修改score即可
/// Screen Space UI：分数值映射到Slider/Image进度条
/// 启用材质发光关键字，globalIlluminationFlags设为RealtimeEmissive
/// </summary>
public class CrystalBallController : BaseDeviceController
{
    [Header("=== 绑定组件 ===")]
    [Tooltip("拖入自制的水晶球材质")]
    public Material crystalMat;
    [Tooltip("拖入水晶球的粒子系统（可选）")]
    public ParticleSystem crystalParticle;

    [Header("=== 指令控制参数 ===")]
    [Range(0, 100)] // 滑块型输入：0-100范围
    public int score = 0; // 核心修改：score改为0-100范围的整数
    /// <summary>
    /// Value that Update reads each frame; derived as score / 100 in ExecuteCommand and zeroed in
    /// ResetDevice, so a score of 75 gives 0.75.
    /// </summary>
    private float focusValue = 0f; // 归一化专注度（0-1），内部使用

    [Header("=== 分数UI进度条配置（Screen Space）===")]
    [Tooltip("UI画布（设为Screen Space - Overlay/Camera）")]
    public Canvas scoreCanvas; // 直接指向你的ScoreProgressUI
    [Tooltip("分数进度条Slider（UI Slider）")]
    public Slider scoreSlider; // 需在Inspector中绑定
    [Tooltip("分数文本显示（TMP_Text）")]
    public TMP_Text scoreText; // 需在Inspector中绑定（可选）

    // 私有变量
    private Vector3 baseScale;    // 基础实际尺寸
    private Vector3 basePos;      // 基础实际本地坐标
    /// <summary>
    /// Module structs cached in Start; setting properties on them changes the underlying particle
    /// system.
    /// </summary>
    private ParticleSystem.EmissionModule particleEmission; // 粒子发射模块（优化性能）
    private ParticleSystem.MainModule particleMain; // 粒子主模块
    private Color baseEmissionColor = new Color(0.52f, 0.78f, 0.82f); // 淡蓝淡粉柔光基础色

    // 新增：UI颜色常量（方便修改）
    private readonly Color SliderFillColor = new Color(0.21f, 0.76f, 0.83f, 1f); // #35BDD3 填充色
    private readonly Color SliderBgColor = new Color(0.15f, 0.15f, 0.15f, 0.8f); // 进度条背景色
    private readonly Color TextColor = Color.white; // 文本颜色

    private void Awake()
    {
        // 基础配置（继承BaseDeviceController）
        deviceType = "crystalball";
        deviceName = "水晶球";

        // 先隐藏UI，避免未初始化时显示
        InitUI();
    }

    private void Start()
    {
        // 记录水晶球基础尺寸和位置
        baseScale = transform.localScale;
        // Captured in Start rather than Awake, so the transform the object has when the first
        // frame begins becomes its rest pose.
        basePos = transform.localPosition;

        // 初始化粒子系统
        if (crystalParticle != null)
        {
            particleEmission = crystalParticle.emission;
            particleMain = crystalParticle.main;
            crystalParticle.Play(); // 默认播放粒子
        }

        // 强制激活材质关键参数（核心修复）
        if (crystalMat != null)
        {
            // Turns emission on for the assigned material so that the _EmissionColor written each
            // frame shows.
            crystalMat.EnableKeyword("_EMISSION");
            crystalMat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
        }

        // 注册到指令路由（关键：保留指令控制）
        if (CommandRouter.Instance != null)
        {
            CommandRouter.Instance.RegisterController(deviceType, this);
            LogAction("水晶球控制器注册成功");
        }
        else
        {
            Debug.LogError("❌ CommandRouter实例不存在，水晶球指令控制失效");
        }
    }

    private void Update()
    {
        // Without a material none of the per-frame updates run, including the particle and
        // transform ones.
        if (crystalMat == null) return;

        // 更新所有实际参数（材质+粒子+位移+缩放）
        UpdateMaterialParams();
        if (crystalParticle != null) UpdateParticleParams();
        UpdateTransformParams();
    }

    /// <summary>
    /// 初始化UI：默认隐藏
    /// </summary>
    private void InitUI()
    {
        // 关闭人机界面  
        SetUIActive(true); 

        // 初始化进度条
        if (scoreSlider != null)
        {
            // 禁用手动拖动（核心！）
            scoreSlider.interactable = false;

            // The slider range matches the score range, so score can be assigned to value
            // directly; the slider is non-interactable, so only code moves it.
            scoreSlider.minValue = 0;
            scoreSlider.maxValue = 100;
            scoreSlider.value = 0;

            // 设置进度条填充色（使用常量）
            if (scoreSlider.fillRect != null)
            {
                // Fill and background colors come from the readonly constants; missing Image
                // components are skipped.
                Image fillImg = scoreSlider.fillRect.GetComponent<Image>();
                if (fillImg != null) fillImg.color = SliderFillColor;
            }
            // 设置进度条背景色（使用常量）
            Image bgImg = scoreSlider.GetComponent<Image>();
            if (bgImg != null) bgImg.color = SliderBgColor;
        }

        // 初始化文本
        if (scoreText != null)
        {
            scoreText.text = "0";
            scoreText.color = TextColor; // 文本颜色常量
        }
    }

    /// <summary>
    /// 统一设置UI Canvas/组件的显示/隐藏
    /// </summary>
    /// <param name="active">是否显示（true=可见，false=隐藏）</param>
    private void SetUIActive(bool active)
    {
        active = false;
        // 1. 隐藏/显示Canvas（核心，因为它是附着的画布）
        if (scoreCanvas != null)
        {
            scoreCanvas.gameObject.SetActive(active);
        }

        // 2. 可选：单独控制组件（确保组件也隐藏，双重保险）
        if (scoreSlider != null)
        {
            scoreSlider.gameObject.SetActive(active);
        }
        if (scoreText != null)
        {
            scoreText.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// 将score更新到Screen Space UI组件
    /// </summary>
    private void SyncScoreToUI()
    {
        // 1. 进度条赋值（强制刷新）
        if (scoreSlider != null)
        {
            // Assigns the clamped integer score; the fill color is reapplied on every sync.
            scoreSlider.value = score;
            // 二次刷新，确保画布渲染生效
            if (scoreSlider.fillRect != null)
            {
                Image fillImg = scoreSlider.fillRect.GetComponent<Image>();
                if (fillImg != null) fillImg.color = SliderFillColor; // 使用常量
            }
        }

        // 2. 文本赋值（强制刷新）
        if (scoreText != null)
        {
            scoreText.text = $"{score}";
            scoreText.color = TextColor; // 使用常量
        }
    }

    /// <summary>
    /// 指令控制入口（核心新增）：仅处理set_score指令
    /// </summary>
    public override void ExecuteCommand(DeviceCommand command)
    {
        if (command == null || string.IsNullOrEmpty(command.command))
        {
            SendResponse("error", "无效的水晶球指令");
            return;
        }

        // 仅兼容set_score指令（核心保留）
        if (command.command == "set_score" && int.TryParse(command.param, out int newScore))
        {
            // 1. 指令传入的score强制限制在0-100范围
            score = Mathf.Clamp(newScore, 0, 100);

            // 2. 将score映射到0-1的专注度（用于内部材质/粒子计算）
            focusValue = score / 100f;

            // 3. 同步到Screen Space UI
            SyncScoreToUI();

            // 同步日志
            UpdateStatus($"专注度更新为 {score}分（{focusValue:F2}）");
            // The name match is exact and case-sensitive; out-of-range numbers are clamped before
            // storing, so a param of 150 is stored and reported as 100, and -5 as 0.
            SendResponse("success", $"水晶球专注度已设置为 {score}分");
        }
        else
        {
            // Reached for any other command name and for set_score with a param that int.TryParse
            // rejects; score stays unchanged.
            SendResponse("error", $"无效指令：{command.command}，仅支持set_score指令（参数0-100）");
        }
    }

    /// <summary>
    /// 查询设备状态
    /// </summary>
    public override string GetCurrentStatus()
    {
        return $"水晶球专注度：{score}分（{focusValue:F2}）";
    }

    /// <summary>
    /// 重置设备到初始状态
    /// </summary>
    public override void ResetDevice()
    {
        // Only the stored values and UI are set here; material, particles and transform follow on
        // the next frames through Update, since they are driven from focusValue.
        score = 0;
        focusValue = 0f;
        SyncScoreToUI();
        UpdateStatus("水晶球已重置（专注度0分）");
    }

    /// <summary>
    /// 统一发送指令响应（复用现有NetworkManager）
    /// </summary>
    private void SendResponse(string status, string message)
    {
        if (NetworkManager.Instance != null)
        {
            // With no NetworkManager the reply is dropped without logging.
            NetworkManager.Instance.SendResponse(status, $"[{deviceName}] {message}");
        }
    }

    // 以下为参数联动逻辑
    #region Original Linkage Logic
    /// <summary>
    /// 基于专注度，丝滑映射材质参数
    /// </summary>
    private void UpdateMaterialParams()
    {
        // 1. 金属度：0.3-1.0
        float targetMetallic = Mathf.Lerp(0.3f, 1f, focusValue);
        // Worked for focusValue 0.75: metallic 0.825, roughness 0.35, emission intensity 1.35
        // before pulsing, alpha 0.875.
        crystalMat.SetFloat("_Metallic", targetMetallic);

        // 2. 粗糙度：反向映射（0.2-0.8）
        float targetRoughness = Mathf.Lerp(0.8f, 0.2f, focusValue);
        crystalMat.SetFloat("_Roughness", targetRoughness);

        // 3. 分状态发光：散焦柔光 → 高能耀光
        float baseIntensity = focusValue * 1.8f; // 基础发光强度
        // 高专注额外能量脉冲
        if (focusValue > 0.7f)
        {
            // Above 0.7 the intensity is multiplied by a sine between 0.85 and 1.15 with a 2.5 s
            // period.
            float pulse = Mathf.Sin(Time.time * Mathf.PI * 0.8f) * 0.15f + 1f;
            baseIntensity *= pulse;
        }

        // 应用发光参数
        crystalMat.SetColor("_EmissionColor", baseEmissionColor * baseIntensity);

        // 4. 透明度
        Color targetColor = crystalMat.color;
        targetColor.a = Mathf.Lerp(0.5f, 1f, focusValue);
        crystalMat.color = targetColor;

        // 5. 纹理微动
        if (crystalMat.mainTexture != null)
        {
            // The offset accumulates every frame by focusValue * 0.003, such as 0.0015 per frame
            // at 0.5, and stops at zero focus; the emission map is kept on the same offset.
            crystalMat.mainTextureOffset += new Vector2(0, focusValue * 0.003f);
            if (crystalMat.GetTexture("_EmissionMap") != null)
                crystalMat.SetTextureOffset("_EmissionMap", crystalMat.mainTextureOffset);
        }
    }

    /// <summary>
    /// 粒子随专注度动态调整
    /// 1. startSpeed用MinMaxCurve包装
    /// 2. 发射速率：专注度×80（0-80颗/秒）
    /// 3. 粒子速度：0.6-1.4m/s
    /// </summary>
    private void UpdateParticleParams()
    {
        // 发射速率（×80）
        particleEmission.rateOverTime = focusValue * 80f;

        // 粒子速度（0.6-1.4m/s）
        // 用MinMaxCurve包装数值
        particleMain.startSpeed = new ParticleSystem.MinMaxCurve(0.6f + focusValue * 0.8f);

        // 粒子透明度呼应专注度
        Color particleColor = new Color(0.52f, 0.78f, 0.82f, Mathf.Lerp(0.2f, 0.9f, focusValue));
        // At focusValue 0.75 this gives 60 particles per second, a start speed of 1.2 and alpha
        // 0.725; at 0 emission stops.
        particleMain.startColor = particleColor;
    }

    /// <summary>
    /// 位移/缩放随专注度动态调整
    /// </summary>
    private void UpdateTransformParams()
    {
        // 缩放动画
        float targetScaleFactor = Mathf.Lerp(0.9f, 1.1f, focusValue);
        // Lerping by Time.deltaTime * 5 moves the scale a fraction of the remaining gap each
        // frame, so it gradually approaches baseScale times 0.9–1.1; focusValue 0.75 targets 1.05.
        transform.localScale = Vector3.Lerp(
            transform.localScale,
            baseScale * targetScaleFactor,
            Time.deltaTime * 5f
        );

        // 上下浮动
        float floatAmplitude = Mathf.Lerp(0f, 0.06f, focusValue);
        // Bobbing amplitude runs from 0 to 0.06 units on a sine with a period of about 6.28 s; x
        // and z are pinned to the base position every frame.
        float targetY = basePos.y + Mathf.Sin(Time.time * 1f) * floatAmplitude;
        transform.localPosition = new Vector3(
            basePos.x,
            Mathf.Lerp(transform.localPosition.y, targetY, Time.deltaTime * 3f),
            basePos.z
        );
    }
    #endregion

    private void OnDestroy()
    {
        // 销毁时取消注册
        if (CommandRouter.Instance != null)
        {
            // Removes the key registered in Start so the router stops routing to this destroyed
            // instance.
            CommandRouter.Instance.UnregisterController(deviceType);
        }
    }
}
