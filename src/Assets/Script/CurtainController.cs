/*
 * Drives two curtain Animators that share one clip, treating normalized time 0.5 as open and 1.0
 * as closed. Start snaps both curtains to the open pose and registers with CommandRouter under
 * "curtain"; ExecuteCommand then accepts toggle_curtain_open, _close and _stop. An open or close
 * works out a start point, plays the clip at animPlaySpeed and schedules OnAnimationComplete after
 * the time that segment needs, and that callback freezes the Animators by disabling them. The
 * isAnimPlaying flag blocks further open/close commands until that callback, a stop or a reset; a
 * stop records where the left curtain halted so the next move resumes from there.
 */
using UnityEngine;

public class CurtainController : BaseDeviceController
{
    [Header("🚪 窗帘核心配置")]
    public GameObject leftCurtainObj;
    public GameObject rightCurtainObj;

    // 动画控制器中的状态名
    [Tooltip("动画控制器中的状态名")]
    public string sharedAnimationName = "CurtainAnimation";

    [Tooltip("动画播放速度")]
    public float animPlaySpeed = 1f;

    // 窗帘状态
    private bool isCurtainOpen = true;  // 默认打开
    /// <summary>
    /// Once a move starts this holds its target frame, not the live position; only StopAnimation
    /// writes back the frame actually reached.
    /// </summary>
    private float currentNormalizedTime = OPEN_FRAME;  // 当前动画进度 - 默认0.5f帧
    // 关键帧定义
    private const float OPEN_FRAME = 0.5f;    // 窗帘打开的准确帧位
    private const float CLOSE_FRAME = 1f;     // 窗帘关闭的准确帧位
    private const float OPEN_START_FRAME = 0f; 
    // 动画总片段时长（关键！确保和Animator完全一致）
    [Tooltip("动画片段总时长（秒）")]
    public float animTotalLength = 2f;  // 动画片段长度（秒）

    // 动画控制器
    private Animator leftCurtainAnim;
    private Animator rightCurtainAnim;
    private bool isCurtainStop = false;  // 停止状态
    /// <summary>
    /// Set by ToggleCurtains when a move starts; cleared by OnAnimationComplete, by a stop and by
    /// ResetDevice.
    /// </summary>
    private bool isAnimPlaying = false; // 动画播放中标记（防止重复指令）

    private void Awake()
    {
        // Overrides any inspector value, because Start uses deviceType as the CommandRouter key.
        deviceType = "curtain";
        Debug.Log($"[{deviceName}] Awake调用");
    }

    private void Start()
    {
        Debug.Log($"[{deviceName}] Start调用");
        // The Animators must be fetched before ResetDevice can pose them through ForceSetToFrame,
        // and registration comes only after the curtains are posed.
        InitializeCurtains();
        ResetDevice();

        // --- 核心注册逻辑 ---
        if (CommandRouter.Instance != null)
        {
            CommandRouter.Instance.RegisterController(deviceType, this);
            Debug.Log($"[{deviceName}] 成功注册到CommandRouter");
        }
    }

    // 组件销毁时注销
    private void OnDestroy()
    {
        if (CommandRouter.Instance != null)
        {
            // Unregisters by the same type key used in Start; if the router is already gone,
            // nothing is done.
            CommandRouter.Instance.UnregisterController(deviceType);
        }
    }

    // 初始化窗帘动画组件
    private void InitializeCurtains()
    {
        Debug.Log($"[{deviceName}] 初始化窗帘");

        // 左窗帘初始化
        if (leftCurtainObj != null)
        {
            leftCurtainAnim = leftCurtainObj.GetComponent<Animator>();
            if (leftCurtainAnim == null)
            {
                Debug.LogError($"[{deviceName}] 左窗帘缺少Animator组件！", leftCurtainObj);
                // This return also skips the right curtain and the progress reset below.
                return;
            }

            // 检查Animator是否有动画控制器
            if (leftCurtainAnim.runtimeAnimatorController == null)
            {
                Debug.LogError($"[{deviceName}] 左窗帘Animator没有分配动画控制器！", leftCurtainObj);
                // 不返回，继续尝试其他方法
            }

            // 安全的初始化顺序：
            leftCurtainAnim.enabled = true;

            // 设置播放速度为0（暂停状态）
            leftCurtainAnim.speed = 0;

            // 强制设置到打开状态（0.5f帧）-
            leftCurtainAnim.Play(sharedAnimationName, 0, OPEN_FRAME);
            // Play at speed 0 only selects the state and time; Update(0f) evaluates the pose now
            // rather than on the next Animator tick.
            leftCurtainAnim.Update(0f); // 立即更新到设定帧

        }
        else
        {
            Debug.LogError($"[{deviceName}] 左窗帘对象未分配！", this);
        }

        // 右窗帘初始化
        if (rightCurtainObj != null)
        {
            rightCurtainAnim = rightCurtainObj.GetComponent<Animator>();
            if (rightCurtainAnim == null)
            {
                Debug.LogError($"[{deviceName}] 右窗帘缺少Animator组件！", rightCurtainObj);
                return;
            }

            // 检查Animator是否有动画控制器
            if (rightCurtainAnim.runtimeAnimatorController == null)
            {
                Debug.LogError($"[{deviceName}] 右窗帘Animator没有分配动画控制器！", rightCurtainObj);
                // 不返回，继续尝试其他方法
            }

            rightCurtainAnim.enabled = true;

            // 设置播放速度为0（暂停状态）
            rightCurtainAnim.speed = 0;

            // 强制设置到打开状态（0.5f帧）
            rightCurtainAnim.Play(sharedAnimationName, 0, OPEN_FRAME);
            rightCurtainAnim.Update(0f); // 立即更新到设定帧

        }
        else
        {
            Debug.LogError($"[{deviceName}] 右窗帘对象未分配！", this);
        }

        // 设置当前进度为OPEN_FRAME（0.5f帧）
        currentNormalizedTime = OPEN_FRAME;

        Debug.Log($"[{deviceName}] 初始化完成，设置到{OPEN_FRAME}f帧");
    }

    // 强制设置到指定帧（无动画，直接显示）
    private void ForceSetToFrame(float normalizedTime)
    {
        // 左窗帘强制设置
        if (leftCurtainAnim != null && leftCurtainAnim.gameObject.activeInHierarchy)
        {
            // Poses the curtain, then disables the Animator so it holds that pose; curtains whose
            // object is inactive in the hierarchy are skipped.
            leftCurtainAnim.enabled = true;
            leftCurtainAnim.speed = 0;
            leftCurtainAnim.Play(sharedAnimationName, 0, normalizedTime);
            leftCurtainAnim.Update(0f); // 立即应用
            leftCurtainAnim.enabled = false; // 临时禁用，防止播放
            Debug.Log($"[{deviceName}] 左窗帘强制设置到{normalizedTime}f帧");
        }

        // 右窗帘强制设置
        if (rightCurtainAnim != null && rightCurtainAnim.gameObject.activeInHierarchy)
        {
            rightCurtainAnim.enabled = true;
            rightCurtainAnim.speed = 0;
            rightCurtainAnim.Play(sharedAnimationName, 0, normalizedTime);
            rightCurtainAnim.Update(0f);
            rightCurtainAnim.enabled = false;
            Debug.Log($"[{deviceName}] 右窗帘强制设置到{normalizedTime}f帧");
        }
    }

    // 窗帘开关/停止
    private void ToggleCurtains(string cmd)
    {
        // 确定目标状态
        bool targetIsOpen = true; // 默认为打开
        // Open and close clear the stop flag and stop sets it. Any other string throws, and
        // ExecuteCommand catches that and reports an error.
        switch (cmd)
        {
            case "toggle_curtain_open":
                isCurtainStop = false;
                targetIsOpen = true;
                break;
            case "toggle_curtain_close":
                isCurtainStop = false;
                targetIsOpen = false;
                break;
            case "toggle_curtain_stop":
                isCurtainStop = true;
                break;
            default:
                throw new System.ArgumentException("不支持的命令：" + cmd);
        }

        // --- 情况A：停止动画 ---
        if (isCurtainStop == true)
        {
            // A stop runs even in the middle of a move and leaves isCurtainOpen at the last
            // target, so the status still names the direction of travel.
            StopAnimation(); // 只需停止，不要改 isCurtainOpen
            isAnimPlaying = false; // 解锁
            return;
        }

        // --- 情况B：启动动画 ---
        if (isAnimPlaying == true)
        {
            // ExecuteCommand read the flag before this call, so it reports a dropped command as an
            // error.
            Debug.Log($"[{deviceName}] 动画播放中，忽略切换指令");
            return;
        }

        isAnimPlaying = true; // 上锁

        // 1. 计算起止帧位
        float currentFrame = currentNormalizedTime;
        float targetFrame;
        float startFrame; // 建立真实的起点

        // Closing from open: 0.5 → 1.0. Closing after a stop at 0.3 in the opening half: the start
        // becomes 1 - 0.3 = 0.7, the matching point in the closing half, and the clip plays 0.7 →
        // 1.0.
        if (targetIsOpen == false)
        {    // 关闭窗帘
            targetFrame = CLOSE_FRAME;
            startFrame = currentFrame;
            if (currentNormalizedTime < OPEN_FRAME)
            {
                startFrame = CLOSE_FRAME - currentNormalizedTime;
            }
            Debug.Log($"[{deviceName}] 开始关闭动画：{startFrame}f → {targetFrame}f");
        }
        else
        {                                           // 打开窗帘
            // Opening from closed: 1 - 1.0 = 0, so the clip plays 0 → 0.5. After a stop at 0.8 it
            // opens from 0.2. At or below 0.5 the start is kept, so opening from 0.5 is a
            // zero-length move.
            targetFrame = OPEN_FRAME;
            startFrame = currentFrame;
            if (currentFrame > targetFrame)
            {
                startFrame = CLOSE_FRAME - currentNormalizedTime;
            }
            Debug.Log($"[{deviceName}] 开始打开动画：{startFrame}f → {targetFrame}f");
        }

        // 2. 开始播放动画 - 使用startFrame而不是currentFrame
        PlayAnimation(startFrame, targetFrame);

        // 3. 立即更新状态（但标记为播放中）
        isCurtainOpen = targetIsOpen;
        // The target state is stored at the start of the move, so status and replies report the
        // destination while the curtains are still moving.
        UpdateStatus(isCurtainOpen ? "正在打开" : "正在关闭");
    }

    // 播放动画到指定帧（核心方法 - 避免0.5f→0f瞬移）
    private void PlayAnimation(float startFrame, float targetFrame)
    {
        // 计算帧位差值
        float frameDiff = Mathf.Abs(targetFrame - startFrame);
        // 计算动画时长：时长 = (帧差 / 总帧数) × 总时长 ÷ 速度
        float playDuration = animTotalLength * frameDiff / animPlaySpeed;

        if (playDuration < 0.01f) playDuration = 0.01f;
        // --- 左窗帘 ---
        if (leftCurtainAnim != null)
        {
            leftCurtainAnim.enabled = true;
            leftCurtainAnim.speed = animPlaySpeed; // 开始播放
            // The Animators are not given an end frame; they keep playing until
            // OnAnimationComplete disables them after playDuration.
            leftCurtainAnim.Play(sharedAnimationName, 0, startFrame);
        }

        // --- 右窗帘 ---
        if (rightCurtainAnim != null)
        {
            rightCurtainAnim.enabled = true;
            rightCurtainAnim.speed = animPlaySpeed; // 开始播放
            rightCurtainAnim.Play(sharedAnimationName, 0, startFrame);
        }

        // 更新当前进度为目标帧
        currentNormalizedTime = targetFrame;

        // 动画结束后执行回调
        Invoke(nameof(OnAnimationComplete), playDuration);
    }

    // 停止动画（保持在当前帧，记录实际进度）
    private void StopAnimation()
    {
        // Cancelling first keeps a pending OnAnimationComplete from later reporting the move as
        // finished.
        CancelInvoke(nameof(OnAnimationComplete)); // 取消定时器

        if (leftCurtainAnim != null)
        {
            // 1. 记录实际进度（已禁用的Animator不在播放，保留已记录的帧位）
            if (leftCurtainAnim.enabled) currentNormalizedTime = leftCurtainAnim.GetCurrentAnimatorStateInfo(0).normalizedTime;
            // 2. 强制速度为0，停在当前帧
            leftCurtainAnim.speed = 0;
            leftCurtainAnim.enabled = false;
        }

        if (rightCurtainAnim != null)
        {
            rightCurtainAnim.speed = 0;
            rightCurtainAnim.enabled = false;
        }
        Debug.Log("当前动画进度：" + currentNormalizedTime.ToString());
    }
    
    // 动画播放完成（恢复暂停状态）
    private void OnAnimationComplete()
    {
        // 动画完成，解除锁定
        isAnimPlaying = false;
        // Disabling the Animators, not just zeroing their speed, holds whatever pose was reached
        // after playDuration; the pose is not snapped to the target frame.
        Debug.Log("OnAnimationComplete==========:" + currentNormalizedTime.ToString());
        // 双保险锁定最终帧
        if (leftCurtainAnim != null)
        {
            leftCurtainAnim.speed = 0;
            leftCurtainAnim.enabled = false;
        }
        if (rightCurtainAnim != null)
        {
            rightCurtainAnim.speed = 0;
            rightCurtainAnim.enabled = false;
        }


        // isCurtainOpen was set when the move started, so this reports the direction that just
        // finished.
        string statusText = isCurtainOpen ? "已打开（0.5f帧）" : "已关闭（1f帧）";
        UpdateStatus(statusText);
        Debug.Log($"[{deviceName}] 动画完成：{statusText}");
    }


    public override void ExecuteCommand(DeviceCommand command)
    {
        // A null or empty command gets an error reply and changes no state.
        if (command == null || string.IsNullOrEmpty(command.command))
        {
            SendResponse("error", "无效命令");
            return;
        }

        // 统一小写，去除空格
        string cmd = command.command.ToLower().Trim();

        // 只响应toggle_curtain开头的命令
        if (!cmd.Contains("toggle_curtain"))
        {
            // Any string containing "toggle_curtain" gets past this check; strings other than the
            // three exact commands throw in ToggleCurtains and end in the catch below.
            SendResponse("error", "不支持的命令：" + cmd);
            return;
        }

        try
        {
            // 执行窗帘动作（动画播放中的开/关指令会被忽略）
            bool ignored = isAnimPlaying;
            ToggleCurtains(cmd);

            // 根据当前状态返回提示（被忽略的指令答error）
            if (cmd == "toggle_curtain_stop")
            {
                SendResponse("success", "窗帘停止");
            }
            else
            {
                // For an ignored command the text follows the move already running, not the
                // requested one.
                SendResponse(ignored ? "error" : "success", isCurtainOpen ? "窗帘将打开" : "窗帘将关闭");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[{deviceName}] 执行命令失败：" + e.Message, this);
            SendResponse("error", "执行失败：" + e.Message);
        }
    }
    
    // 重置设备 - 恢复到0.5f帧（打开状态）
    public override void ResetDevice()
    {
        // Cancels any pending callback and clears the lock, so a move in progress ends at the open
        // pose.
        Debug.Log($"[{deviceName}] 重置设备到初始状态");
        isCurtainOpen = true;  // 改为打开状态
        currentNormalizedTime = OPEN_FRAME;
        isAnimPlaying = false; // 重置动画标记
        CancelInvoke(nameof(OnAnimationComplete)); // 取消定时器

        // 强制设置到0.5f帧（打开状态）
        ForceSetToFrame(OPEN_FRAME);

        UpdateStatus("窗帘已打开（0.5f帧）");
    }

    // 显示当前动画进度
    public override string GetCurrentStatus()
    {
        // While moving, this shows the target frame, for example "开（1f）" during a close; after a
        // stop it shows the frame actually reached.
        string state = isCurtainOpen ? $"开（{currentNormalizedTime}f）" : $"关（{currentNormalizedTime}f）";
        string moving = isAnimPlaying ? "动画中" : "静止";
        return $"{deviceName}：{state} | {moving}";
    }

    // 编辑器可视化提示（选中对象时）
    private void OnDrawGizmosSelected()
    {
        if (!Application.isPlaying && leftCurtainObj != null && rightCurtainObj != null)
        {
            GUIStyle style = new GUIStyle();
            style.normal.textColor = Color.yellow;
            style.fontSize = 12;

            // 左窗帘位置
            Vector3 leftPos = leftCurtainObj.transform.position + Vector3.up * 0.5f;
            // 右窗帘位置
            Vector3 rightPos = rightCurtainObj.transform.position + Vector3.up * 0.5f;
        }
    }
}
