/*
 * Drives a TV that swaps one material slot of a screen renderer between an off material and a
 * video material, and plays per-channel VideoClips through a VideoPlayer whose audio tracks go to
 * an AudioSource. It also shows a world-space volume slider and percentage text that hide again
 * after a delay. Text commands arrive through ExecuteCommand, map onto private power, channel and
 * volume methods, and each one sends a reply through NetworkManager. currentVolume holds the
 * volume; each path that changes it also writes it to the AudioSource. Awake builds the components
 * and resets the TV to off before Start registers it with CommandRouter.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityEngine.Video;

[RequireComponent(typeof(VideoPlayer))]
[RequireComponent(typeof(AudioSource))]
public class TVController : BaseDeviceController
{
    [Header("📡 频道配置")]
    [Tooltip("频道对应的视频片段列表")]
    public List<VideoClip> channelVideos = new List<VideoClip>();

    [Header("📺 视频播放配置")]
    [Tooltip("电视屏幕的MeshRenderer组件")]
    public Renderer screenRenderer;
    [Tooltip("关机时显示的默认材质")]
    public Material defaultMaterial;
    [Tooltip("开机播放视频时的材质（需绑定_MainTex）")]
    public Material videoMaterial;

    // 基础状态
    private bool isTVOn = false;
    /// <summary>
    /// Zero-based index into channelVideos, shown to users as index + 1; ResetDevice puts it back
    /// to 0.
    /// </summary>
    private int currentChannelIndex = 0;

    [Header("🔊 音量配置")]
    [Tooltip("每次音量增减的步长（0.01~0.2）")]
    [Range(0.01f, 0.2f)]
    public float volumeStep = 0.1f;
    // 唯一真相源（仅代码更新）
    private float currentVolume = 0.5f;

    [Tooltip("音量调节滑块（UI Slider）")]
    public Slider volumeSlider;
    [Tooltip("音量百分比显示文本（TMP_Text）")]
    public TMP_Text volumeText;
    /// <summary>
    /// Set once WaitAndInitSlider has wired the slider; PowerOn uses it to decide between running
    /// that setup and only syncing the value.
    /// </summary>
    private bool isSliderInitialized = false;

    [Tooltip("音量UI根物体（拖入TV下的空物体）")]
    public Transform volumeUIRoot;
    [Header("🖥️ 音量UI显示设置")]
    [Tooltip("音量UI显示时长（秒）")]
    public float volumeUIShowDuration = 2f;
    [Tooltip("是否锁定UI朝向（始终面向相机）")]
    public bool lockUIRotation = true;
    [Tooltip("自动创建UI时的局部偏移")]
    public Vector3 uiLocalOffset = new Vector3(0.2f, -0.15f, 0.01f);
    [Tooltip("自动创建UI时的局部缩放（适配世界空间）")]
    public Vector3 uiLocalScale = new Vector3(0.01f, 0.01f, 0.01f);

    // 私有组件与变量
    private VideoPlayer videoPlayer;
    private AudioSource audioSource;
    private Camera mainCamera;
    /// <summary>
    /// Handle of the pending hide countdown, kept so a new volume change can cancel and restart it.
    /// </summary>
    private Coroutine hideVolumeUICoroutine;

    [Header("💡 状态指示")]
    [Tooltip("电源指示灯Light组件")]
    public Light powerIndicator;
    [Tooltip("开机指示灯颜色")]
    public Color powerOnColor = Color.green;
    [Tooltip("关机指示灯颜色")]
    public Color powerOffColor = Color.red;

    /// <summary>
    /// Only this slot of the screen's materials is swapped, so the renderer needs at least three
    /// materials (indices 0 to 2); CheckBasicConfig reports fewer, and PowerOn and PowerOff skip
    /// the swap.
    /// </summary>
    private const int SCREEN_MATERIAL_INDEX = 2;

    /// <summary>
    /// Component setup runs before ResetDevice, whose PowerOff stops the player and source, so the
    /// TV starts off with the default material, channel 0 and volume 0.5. The camera is captured
    /// once here.
    /// </summary>
    private void Awake()
    {
        deviceType = "tv";
        InitializeBasicComponents();
        InitVolumeUIRoot();
        ResetDevice();
        mainCamera = Camera.main ?? Camera.current;
    }

    private void Start()
    {
        // Slider setup is deferred by one frame through the coroutine; the UI is hidden
        // immediately.
        StartCoroutine(WaitAndInitSlider());
        SetVolumeUIActive(false); // 初始仅隐藏UI，不影响本体
        if (CommandRouter.Instance != null)
        {
            CommandRouter.Instance.RegisterController(deviceType, this);
        }
        LogUIHierarchy();
    }

    /// <summary>
    /// Runs after all Update calls, so the facing uses the camera position for this frame.
    /// </summary>
    private void LateUpdate()
    {
        // 仅更新UI朝向，本体不受影响
        if (lockUIRotation && volumeUIRoot != null && mainCamera != null)
        {
            UpdateUIFaceCamera();
        }
    }

    private void OnDestroy()
    {
        if (volumeSlider != null)
        {
            // Detaches the callback so the slider no longer calls into this destroyed controller.
            volumeSlider.onValueChanged.RemoveListener(OnVolumeSliderChanged);
        }
        if (hideVolumeUICoroutine != null)
        {
            StopCoroutine(hideVolumeUICoroutine);
        }
        // 安全注销
        if (CommandRouter.Instance != null)
        {
            CommandRouter.Instance.UnregisterController(deviceType);
        }
    }

    /// <summary>
    /// Editor-only marker: cyan at the actual UI root with a line from the TV, or yellow where an
    /// auto-created root would be placed.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (volumeUIRoot != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(volumeUIRoot.position, 0.05f);
            Gizmos.DrawLine(transform.position, volumeUIRoot.position);
        }
        else
        {
            Vector3 uiWorldPos = transform.TransformPoint(uiLocalOffset);
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(uiWorldPos, 0.05f);
        }
    }

    private void InitializeBasicComponents()
    {
        // spatialBlend 0 makes the TV sound fully 2D, so volume does not depend on the listener's
        // distance.
        audioSource = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.mute = false;
        audioSource.volume = currentVolume;
        audioSource.spatialBlend = 0f;
        audioSource.loop = false;
        audioSource.enabled = true;

        videoPlayer = GetComponent<VideoPlayer>() ?? gameObject.AddComponent<VideoPlayer>();
        videoPlayer.playOnAwake = false;
        videoPlayer.isLooping = true;
        // Frames are written into the screenRenderer's _MainTex property; the renderer is bound
        // here once, in Awake.
        videoPlayer.renderMode = VideoRenderMode.MaterialOverride;
        videoPlayer.targetMaterialRenderer = screenRenderer;
        videoPlayer.targetMaterialProperty = "_MainTex";
        videoPlayer.source = VideoSource.VideoClip;

        ConfigureAudioOutput();
        CheckBasicConfig();
    }

    private void InitVolumeUIRoot()
    {
        // 禁止将TV本体设为volumeUIRoot
        if (volumeUIRoot == transform)
        {
            Debug.LogError($"[{deviceName}] 禁止将TV本体设为volumeUIRoot！请创建空物体作为UI父级");
            volumeUIRoot = null;
        }

        // An auto-created root gets a world-space Canvas and is placed at uiLocalOffset and
        // uiLocalScale relative to the TV; any assigned slider and text are moved under it.
        if (volumeUIRoot == null)
        {
            Debug.LogWarning($"[{deviceName}] 未设置volumeUIRoot，自动创建TVVolumeUI");
            GameObject uiRoot = new GameObject("TVVolumeUI");
            uiRoot.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace; // UI组件须在画布下才能渲染
            uiRoot.transform.SetParent(transform);
            uiRoot.transform.localPosition = uiLocalOffset;
            uiRoot.transform.localScale = uiLocalScale;
            uiRoot.transform.localRotation = Quaternion.identity;
            volumeUIRoot = uiRoot.transform;

            // 重新挂载UI组件到根物体
            if (volumeSlider != null) volumeSlider.transform.SetParent(volumeUIRoot);
            if (volumeText != null) volumeText.transform.SetParent(volumeUIRoot);
        }
        else
        {
            // 强制UI父级为TV本体，标准化层级
            if (volumeUIRoot.parent != transform)
            {
                Debug.LogWarning($"[{deviceName}] volumeUIRoot父级不是TV，自动修正");
                volumeUIRoot.SetParent(transform);
            }
        }
    }

    private System.Collections.IEnumerator WaitAndInitSlider()
    {
        // Resumes on the next frame, after the first frame's Start calls have run.
        yield return null;
        
        // Covers a second run, for example one started by PowerOn, and a missing slider; only the
        // missing slider is logged.
        if (isSliderInitialized || volumeSlider == null)
        {
            if (volumeSlider == null) Debug.LogWarning($"[{deviceName}] 未赋值音量Slider！");
            yield break;
        }

        volumeSlider.minValue = 0f;
        volumeSlider.maxValue = 1f;
        volumeSlider.value = currentVolume;
        volumeSlider.interactable = isTVOn;
        // Remove-then-add keeps the callback registered exactly once, even if setup repeats.
        volumeSlider.onValueChanged.RemoveListener(OnVolumeSliderChanged);
        volumeSlider.onValueChanged.AddListener(OnVolumeSliderChanged);
        
        UpdateVolumeText();
        isSliderInitialized = true;
        Debug.Log($"[{deviceName}] Slider初始化完成，当前音量: {currentVolume * 100}%");
    }
    
    private void ConfigureAudioOutput()
    {
        videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
        // Routes track 0 at setup; ReconfigureAudioForClip later sets the track count from each
        // clip it plays.
        videoPlayer.controlledAudioTrackCount = 1;
        videoPlayer.EnableAudioTrack(0, true);
        videoPlayer.SetTargetAudioSource(0, audioSource);
        videoPlayer.aspectRatio = VideoAspectRatio.Stretch;
    }

    private void CheckBasicConfig()
    {
        if (screenRenderer == null)
        {
            Debug.LogError($"[{deviceName}] 未设置屏幕Renderer！");
        }
        else if (screenRenderer.materials.Length <= SCREEN_MATERIAL_INDEX)
        {
            Debug.LogError($"[{deviceName}] 屏幕材质数量不足，需要至少{SCREEN_MATERIAL_INDEX + 1}个！");
        }
        if (defaultMaterial == null) Debug.LogError($"[{deviceName}] 未设置默认材质！");
        if (videoMaterial == null) Debug.LogError($"[{deviceName}] 未设置视频材质！");
        if (channelVideos.Count > 0 && channelVideos[0] != null)
        {
            Debug.Log($"[{deviceName}] 第一个视频音频轨道数: {channelVideos[0].audioTrackCount}");
        }
    }

    private void TogglePower()
    {
        if (isTVOn)
        {
            PowerOff();
        }
        else
        {
            PowerOn();
        }
        // 电源状态变化后同步Slider可交互性
        if (volumeSlider != null)
        {
            // Slider interactivity follows the new power state only on this toggle path; power_on
            // and power_off do not set it.
            volumeSlider.interactable = isTVOn;
            SyncVolumeToSlider(true);
        }
    }

    private void PowerOn()
    {
        isTVOn = true;

        // 切换到视频材质
        if (screenRenderer != null && videoMaterial != null && screenRenderer.materials.Length > SCREEN_MATERIAL_INDEX)
        {
            // The materials array is edited as a local copy and assigned back, because editing the
            // returned array alone does not change the renderer.
            Material[] mats = screenRenderer.materials;
            mats[SCREEN_MATERIAL_INDEX] = videoMaterial;
            screenRenderer.materials = mats;
        }

        // 播放视频
        if (videoPlayer != null && channelVideos.Count > 0)
        {
            videoPlayer.clip = channelVideos[currentChannelIndex];
            ReconfigureAudioForClip(channelVideos[currentChannelIndex]);
            videoPlayer.Play();
            // The source is started only if it is not already playing, which avoids restarting it.
            if (audioSource != null && !audioSource.isPlaying)
            {
                audioSource.Play();
            }
        }

        // 同步UI（不激活UI，仅同步数值）
        UpdatePowerLight();
        UpdateStatus("电视已开启");
        // If the TV powers on before the deferred setup has finished, the setup is started here;
        // otherwise only the value and text are synced.
        if (!isSliderInitialized)
        {
            StartCoroutine(WaitAndInitSlider());
        }
        else
        {
            SyncVolumeToSlider(true);
        }
        Debug.Log($"[{deviceName}] 开机，默认频道{currentChannelIndex+1}，音量{currentVolume * 100}%");
    }

    private void PowerOff()
    {
        isTVOn = false;

        // 切换回默认材质
        if (screenRenderer != null && defaultMaterial != null && screenRenderer.materials.Length > SCREEN_MATERIAL_INDEX)
        {
            Material[] mats = screenRenderer.materials;
            mats[SCREEN_MATERIAL_INDEX] = defaultMaterial;
            screenRenderer.materials = mats;
        }

        // 停止播放
        if (videoPlayer != null) videoPlayer.Stop();
        if (audioSource != null) audioSource.Stop();

        // 同步UI（仅隐藏UI，不重置params）
        UpdatePowerLight();
        // Powering off hides the volume UI but keeps currentVolume and the channel index.
        SetVolumeUIActive(false);
        UpdateStatus("电视已关闭");
        Debug.Log($"[{deviceName}] 关机");
    }

    private void NextChannel()
    {
        if (!isTVOn || channelVideos.Count == 0) return;
        // Wraps forward; with 3 channels, index 2 becomes (2 + 1) % 3 = 0.
        currentChannelIndex = (currentChannelIndex + 1) % channelVideos.Count;
        PlayCurrentChannel();
        UpdateStatus($"切换到频道{currentChannelIndex+1}");
        Debug.Log($"[{deviceName}] 切换到频道{currentChannelIndex+1}");
    }

    private void PrevChannel()
    {
        if (!isTVOn || channelVideos.Count == 0) return;
        // Adding Count keeps the operand non-negative; with 3 channels, index 0 becomes (0 - 1 +
        // 3) % 3 = 2.
        currentChannelIndex = (currentChannelIndex - 1 + channelVideos.Count) % channelVideos.Count;
        PlayCurrentChannel();
        UpdateStatus($"切换到频道{currentChannelIndex+1}");
        Debug.Log($"[{deviceName}] 切换到频道{currentChannelIndex+1}");
    }

    private void PlayCurrentChannel()
    {
        // A null slot leaves the current clip playing, although the index has already moved.
        if (videoPlayer == null || channelVideos[currentChannelIndex] == null) return;
        videoPlayer.clip = channelVideos[currentChannelIndex];
        ReconfigureAudioForClip(channelVideos[currentChannelIndex]);
        videoPlayer.Play();
    }
    
    private void ReconfigureAudioForClip(VideoClip clip)
    {
        if (clip == null) return;
        // Every audio track of the clip is enabled and sent to the same AudioSource, and the
        // stored volume is applied again.
        videoPlayer.controlledAudioTrackCount = clip.audioTrackCount;
        for (ushort i = 0; i < clip.audioTrackCount; i++)
        {
            videoPlayer.EnableAudioTrack(i, true);
            videoPlayer.SetTargetAudioSource(i, audioSource);
        }
        audioSource.enabled = true;
        audioSource.volume = currentVolume;
    }

    private void VolumeUp()
    {
        if (!isTVOn) return;
        // Clamped at the top; 0.95 + 0.1 gives 1.0 rather than 1.05.
        currentVolume = Mathf.Min(currentVolume + volumeStep, 1f);
        audioSource.volume = currentVolume;
        ShowVolumeUIAndStartHideCountdown();
        SyncVolumeToSlider(true);
        UpdateStatus($"音量+{volumeStep*100}% → {Mathf.RoundToInt(currentVolume*100)}%");
    }

    private void VolumeDown()
    {
        if (!isTVOn) return;
        // Clamped at the bottom; 0.05 - 0.1 gives 0.
        currentVolume = Mathf.Max(currentVolume - volumeStep, 0f);
        audioSource.volume = currentVolume;
        ShowVolumeUIAndStartHideCountdown();
        SyncVolumeToSlider(true);
        UpdateStatus($"音量-{volumeStep*100}% → {Mathf.RoundToInt(currentVolume*100)}%");
    }

    private void OnVolumeSliderChanged(float value)
    {
        // The slider already holds the new value, so only the text is refreshed and no slider sync
        // is done. Unlike the button paths, this callback does not check isTVOn.
        currentVolume = Mathf.Clamp01(value);
        audioSource.volume = currentVolume;
        ShowVolumeUIAndStartHideCountdown();
        UpdateVolumeText();
        UpdateStatus($"Slider调整音量到{Mathf.RoundToInt(currentVolume*100)}%");
    }

    private void SyncVolumeToSlider(bool forceUpdate = false)
    {
        if (volumeSlider == null) return;
        // The listener is detached while the value is set, because changing Slider.value fires
        // onValueChanged, which would re-enter OnVolumeSliderChanged and show the UI.
        volumeSlider.onValueChanged.RemoveListener(OnVolumeSliderChanged);
        volumeSlider.value = currentVolume;
        volumeSlider.onValueChanged.AddListener(OnVolumeSliderChanged);
        UpdateVolumeText();
        if (forceUpdate) Debug.Log($"[{deviceName}] 强制同步音量到UI: {Mathf.RoundToInt(currentVolume * 100)}%");
    }

    private void UpdateVolumeText()
    {
        if (volumeText == null) return;
        // Rounded to a whole percent, so 0.449 shows "45%"; 0% is drawn gray.
        int volumePercent = Mathf.RoundToInt(currentVolume * 100);
        volumeText.text = $"{volumePercent}%";
        volumeText.color = volumePercent > 0 ? Color.white : Color.gray;
    }

    private void UpdatePowerLight()
    {
        if (powerIndicator == null) return;
        powerIndicator.color = isTVOn ? powerOnColor : powerOffColor;
        powerIndicator.intensity = isTVOn ? 1.5f : 0.5f;
    }

    private void UpdateUIFaceCamera()
    {
        // The height difference is dropped so the UI only turns around the vertical axis; facing
        // is skipped when the camera is within 0.1 units horizontally, because the squared length
        // is under 0.01.
        Vector3 dir = mainCamera.transform.position - volumeUIRoot.position;
        dir.y = 0;
        if (dir.sqrMagnitude > 0.01f)
        {
            Quaternion targetRot = Quaternion.LookRotation(dir);
            // The raw x and z quaternion components are copied from the TV's world rotation before
            // the result is assigned.
            targetRot.x = transform.rotation.x;
            targetRot.z = transform.rotation.z;
            volumeUIRoot.rotation = targetRot;
        }
    }

    private void ShowVolumeUIAndStartHideCountdown()
    {
        SetVolumeUIActive(true);
        // Cancels any pending hide, so the UI stays up for a full volumeUIShowDuration after the
        // latest change.
        if (hideVolumeUICoroutine != null) StopCoroutine(hideVolumeUICoroutine);
        hideVolumeUICoroutine = StartCoroutine(HideVolumeUICountdown());
    }

    private System.Collections.IEnumerator HideVolumeUICountdown()
    {
        // WaitForSeconds uses scaled time, so the delay scales with Time.timeScale.
        yield return new WaitForSeconds(volumeUIShowDuration);
        SetVolumeUIActive(false);
        hideVolumeUICoroutine = null;
    }

    private void SetVolumeUIActive(bool isActive)
    {
        // With a root, the root and both children are toggled together; without one, only the
        // slider and text are toggled.
        if (volumeUIRoot != null)
        {
            volumeUIRoot.gameObject.SetActive(isActive);
            if (volumeSlider != null) volumeSlider.gameObject.SetActive(isActive);
            if (volumeText != null) volumeText.gameObject.SetActive(isActive);
            Debug.Log($"[{deviceName}] 音量UI激活状态: {isActive}（通过根物体控制）");
        }
        else
        {
            if (volumeSlider != null) volumeSlider.gameObject.SetActive(isActive);
            if (volumeText != null) volumeText.gameObject.SetActive(isActive);
            Debug.Log($"[{deviceName}] 音量UI激活状态: {isActive}（直接控制）");
        }
    }

    public override void ExecuteCommand(DeviceCommand command)
    {
        if (command == null || string.IsNullOrEmpty(command.command))
        {
            Debug.LogWarning($"[{deviceName}] 无效命令！");
            SendResponse("error", "无效命令格式");
            UpdateStatus("收到无效命令");
            return;
        }

        // Lowercasing makes command names case-insensitive.
        string cmd = command.command.ToLower();
        bool success = false;
        string msg = "";

        try
        {
            switch (cmd)
            {
                case "toggle_power":
                    TogglePower();
                    success = true;
                    msg = isTVOn ? "电视已开启（默认频道1，音量50%）" : "电视已关闭";
                    break;
                case "power_on":
                    // power_on and power_off succeed even when the TV is already in that state,
                    // without restarting or stopping anything.
                    if (!isTVOn) PowerOn();
                    success = true;
                    msg = "电视已开启";
                    break;
                case "power_off":
                    if (isTVOn) PowerOff();
                    success = true;
                    msg = "电视已关闭";
                    break;
                case "next_channel":
                    NextChannel();
                    // When the TV is off, the channel and volume methods return early and the
                    // reply is an error, though the message still names the current channel or
                    // volume.
                    success = isTVOn;
                    msg = $"切换到频道 {currentChannelIndex + 1}";
                    break;
                case "prev_channel":
                    PrevChannel();
                    success = isTVOn;
                    msg = $"切换到频道 {currentChannelIndex + 1}";
                    break;
                case "volume_up":
                    VolumeUp();
                    success = isTVOn;
                    msg = $"音量+{volumeStep*100}% → {Mathf.RoundToInt(currentVolume*100)}%";
                    break;
                case "volume_down":
                    VolumeDown();
                    success = isTVOn;
                    msg = $"音量-{volumeStep*100}% → {Mathf.RoundToInt(currentVolume*100)}%";
                    break;
                case "get_status":
                    success = true;
                    msg = GetCurrentStatus();
                    break;
                default:
                    // Unknown commands leave success false, so they are answered as errors.
                    msg = $"不支持的命令: {cmd}，支持的命令：toggle_power/power_on/power_off/next_channel/prev_channel/volume_up/volume_down/set_channel/get_status";
                    Debug.LogWarning($"[{deviceName}] {msg}");
                    break;
            }
        }
        catch (System.Exception e)
        {
            // success keeps the value it had when the exception was thrown: false for every case
            // except get_status, which sets it before calling GetCurrentStatus.
            msg = $"执行命令出错: {e.Message}";
            Debug.LogError($"[{deviceName}] {msg}");
            UpdateStatus("执行命令出错");
        }

        // One reply per command; a command routed through CommandRouter also gets the router's own
        // success reply.
        SendResponse(success ? "success" : "error", msg);
    }

    public override string GetCurrentStatus()
    {
        // When the TV is off, only the name and off state are reported, with no channel or volume
        // details.
        if (!isTVOn) return $"{deviceName}：已关闭";
        string channelInfo = channelVideos.Count == 0 ? "无频道" : $"频道 {currentChannelIndex + 1}/{channelVideos.Count}";
        string volumeInfo = $"音量 {Mathf.RoundToInt(currentVolume * 100)}%";
        // Reads the player's live playback flag rather than the power state.
        string playState = videoPlayer.isPlaying ? "播放中" : "暂停";
        return $"{deviceName}：已开启 | {channelInfo} | {volumeInfo} | 播放状态：{playState}";
    }

    public override void ResetDevice()
    {
        // Turns the TV off first, then restores channel 0 and volume 0.5 and pushes them to the
        // audio source and the slider.
        PowerOff();
        currentChannelIndex = 0;
        currentVolume = 0.5f;
        if (audioSource != null) audioSource.volume = currentVolume;
        SyncVolumeToSlider(true);
        UpdateStatus("已重置（关闭状态，默认频道1，音量50%）");
    }

    private void SendResponse(string status, string message)
    {
        // Replies are dropped when there is no NetworkManager instance.
        if (NetworkManager.Instance != null)
        {
            NetworkManager.Instance.SendResponse(status, $"[{deviceName}] {message}");
        }
    }

    private void LogUIHierarchy()
    {
        if (volumeUIRoot == null)
        {
            Debug.Log($"[{deviceName}] volumeUIRoot为空");
            return;
        }
        string info = $"[{deviceName}] UI层级信息：\n";
        // The null-conditional operator lets a root without a parent print an empty parent name.
        info += $"volumeUIRoot：{volumeUIRoot.name}（父级：{volumeUIRoot.parent?.name}）\n";
        info += $"UI激活状态：{volumeUIRoot.gameObject.activeSelf}\n";
        info += $"UI缩放：{volumeUIRoot.localScale}\n";
        info += $"Slider：{(volumeSlider == null ? "未赋值" : $"{volumeSlider.name}（激活状态：{volumeSlider.gameObject.activeSelf}）")}\n";
        info += $"Text：{(volumeText == null ? "未赋值" : $"{volumeText.name}（激活状态：{volumeText.gameObject.activeSelf}）")}\n";
        Debug.Log(info);
    }
}
