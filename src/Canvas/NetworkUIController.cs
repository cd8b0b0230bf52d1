/*
 * Runs a persistent singleton panel where the user enters an IPv4 address and a port and toggles a
 * connection through NetworkManager. Awake binds the button's click. Start finds NetworkManager,
 * fills in the default values, paints the UI from IsConnected and subscribes to the connected and
 * disconnected events, which recolor the button and lock or unlock the inputs. A click validates
 * the inputs and calls ConnectServer or DisconnectServer depending on the current state. A short
 * coroutine then clears the click guard and repaints the button from IsConnected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;  
using System.Collections;

public class NetworkUIController : MonoBehaviour
{
    [Header("网络配置UI引用【必须拖拽赋值】")]
    public TMP_InputField IPInputField;
    public TMP_InputField PortInputField;
    public Button ServerToggleBtn;

    [Header("状态显示【留空即可】")]
    public TextMeshProUGUI statusText;

    [Header("默认配置")]
    public string defaultIP = "127.0.0.1";
    public int defaultPort = 8000;

    /// <summary>
    /// Captured in Awake before any recoloring, so SetButtonColor changes only the colors it sets
    /// and keeps the button's other ColorBlock settings. It stays at its default if ServerToggleBtn
    /// was unassigned at Awake.
    /// </summary>
    private ColorBlock originColorBlock;
    private NetworkManager networkManager;
    /// <summary>
    /// Set when a click starts handling and cleared after the delay in EnableButtonAfterDelay (or
    /// earlier on a validation failure), so clicks inside that window are rejected.
    /// </summary>
    private bool isProcessingClick;
    /// <summary>
    /// Becomes true only when InitializeUI found a NetworkManager; it gates the repaint in OnEnable
    /// and stops a second initialization.
    /// </summary>
    private bool isInitialized;
    private int clickCount;
   
    // 单例实例
    public static NetworkUIController Instance { get; private set; }

    // 直接从NetworkManager获取连接状态
    public bool IsServerRunning => networkManager != null && networkManager.IsConnected;

    // 按钮颜色
    [SerializeField] 
    private Color Btn_Stop_Color = Color.white;
    [SerializeField]
    private Color Btn_Run_Color = new Color(0f, 0.6f, 1f, 1f);


    void Awake()
    {
        // 创建/查找单例实例
        if (Instance != null && Instance != this)
        {
            // The first instance wins; any later copy, such as one in a newly loaded scene,
            // destroys its whole GameObject.
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            // Keeps the panel alive across scene loads, which is why later copies must destroy
            // themselves.
            DontDestroyOnLoad(gameObject);
            Debug.Log("✅ UI控制器初始化 - 单例创建成功");
            
            // 初始化时设置按钮点击事件
            if (ServerToggleBtn != null)
            {
                // Clearing first also drops any listeners set in the Inspector, so
                // OnClickToggleServer is the button's only click handler.
                ServerToggleBtn.onClick.RemoveAllListeners();
                ServerToggleBtn.onClick.AddListener(OnClickToggleServer);
                originColorBlock = ServerToggleBtn.colors;
                Debug.Log("✅ 按钮点击事件绑定完成");
            }
        }
    }

    void Start()
    {
        InitializeUI();
    }

    void InitializeUI()
    {

        if (isInitialized) return;
        
        // 查找NetworkManager组件
        GetNetworkManagerInstance();
        
        // On failure isInitialized stays false, so the UI is never painted and OnEnable will not
        // repaint it either.
        if (networkManager == null)
        {
            Debug.LogError("❌ NetworkManager未找到，UI初始化失败");
            return;
        }
        
        // 初始化输入框默认值
        if (IPInputField != null)
        {
            IPInputField.text = defaultIP;
        }

        if (PortInputField != null)
        {
            PortInputField.text = defaultPort.ToString();
        }
        
        // 【关键】立即设置UI状态，不要等待Update()
        UpdateUIStateImmediately();
        
        // 绑定连接状态变更事件（确保只绑定一次）
        if (networkManager != null)
        {
            // Removing a handler that was never added is a no-op for C# events, so remove-then-add
            // leaves exactly one subscription even if this code runs again.
            networkManager.OnServerConnected -= OnServerConnectedHandler;
            networkManager.OnServerDisconnected -= OnServerDisconnectedHandler;
            networkManager.OnServerConnected += OnServerConnectedHandler;
            networkManager.OnServerDisconnected += OnServerDisconnectedHandler;
        }

        isInitialized = true;
    }
    /// <summary>
    /// 立即更新UI状态
    /// </summary>
    void UpdateUIStateImmediately()
    {
        if (networkManager == null) return;

        // State is read directly from NetworkManager rather than cached, so the panel reflects
        // connections made elsewhere.
        bool isConnected = networkManager.IsConnected;
        
        // 立即设置按钮状态
        if (ServerToggleBtn != null)
        {
            ServerToggleBtn.interactable = true;
            SetButtonColor(isConnected ? Btn_Run_Color : Btn_Stop_Color);
        }
        
        // 立即设置输入框状态
        if (IPInputField != null)
        {
            IPInputField.interactable = !isConnected;
            // The inputs are locked and tinted light gray (0.8) while connected, and restored to
            // white when disconnected.
            IPInputField.image.color = isConnected ? new Color(0.8f, 0.8f, 0.8f, 1f) : Color.white;
        }
        
        if (PortInputField != null)
        {
            PortInputField.interactable = !isConnected;
            PortInputField.image.color = isConnected ? new Color(0.8f, 0.8f, 0.8f, 1f) : Color.white;
        }
        
        Debug.Log($"✅ UI状态立即更新: 连接状态={isConnected}");
    }

    void OnEnable()
    {
        // 当UI重新激活时，立即更新状态
        if (isInitialized)
        {
            // On the first activation OnEnable runs before Start, when isInitialized is still
            // false, so this repaint only happens on later re-activations.
            UpdateUIStateImmediately();
        }
    }
    
    /// <summary>
    /// 获取NetworkManager
    /// </summary>
    void GetNetworkManagerInstance()
    {
        //优先用静态实例
        networkManager = NetworkManager.Instance;

        // The static instance is preferred; the scene search is only a fallback.
        if (networkManager != null) return;

        networkManager = FindObjectOfType<NetworkManager>();
        if (networkManager != null)
        {
            Debug.Log("✅ 从场景中找到NetworkManager组件");
            return;
        }

        Debug.LogError("❌ 致命错误：场景中无NetworkManager脚本！");
        // Disabling the component stops its updates; InitializeUI then sees a null manager and
        // returns.
        enabled = false;
    }

    /// <summary>
    /// 【重点】服务器连接成功 - 直接在这里更新UI
    /// </summary>
    void OnServerConnectedHandler()
    {
        // Uses the state carried by the event instead of re-reading IsConnected.
        Debug.Log("✅ 连接事件触发 - 更新UI");
        
        if (ServerToggleBtn != null)
        {
            ServerToggleBtn.interactable = true;
            SetButtonColor(Btn_Run_Color);
        }
        
        SetInputFieldInteractable(false);
    }

    /// <summary>
    /// 【重点】服务器断开连接 - 直接在这里更新UI
    /// </summary>
    void OnServerDisconnectedHandler()
    {
        Debug.Log("✅ 断开事件触发 - 更新UI");
        
        if (ServerToggleBtn != null)
        {
            ServerToggleBtn.interactable = true;
            SetButtonColor(Btn_Stop_Color);
        }
        
        SetInputFieldInteractable(true);
    }

    /// <summary>
    /// 【统一方法】根据当前连接状态，重新设置按钮状态
    /// </summary>
    void UpdateButtonState()
    {
        // Unlike UpdateUIStateImmediately, this only touches the button and leaves the input
        // fields alone.
        if (networkManager == null || ServerToggleBtn == null) return;

        bool isConnected = networkManager.IsConnected;
        
        // 确保按钮一直可交互（无禁用状态）
        ServerToggleBtn.interactable = true;
        
        // 连接时为运行色，未连接时为停止色
        SetButtonColor(isConnected ? Btn_Run_Color : Btn_Stop_Color);
        
        Debug.Log($"🔄 更新按钮状态: 连接状态={isConnected}");
    }
    /// <summary>
    /// 点击连接/断开按钮【防连点+异常保护】
    /// </summary>
    public void OnClickToggleServer()
    {
        // 防重入
        if (isProcessingClick)
        {
            Debug.LogWarning("⚠️ 点击正在处理中，请稍候...");
            return;
        }

        // 组件判空
        if (networkManager == null || ServerToggleBtn == null || IPInputField == null || PortInputField == null)
        {
            Debug.LogError("❌ UI组件未正确初始化");
            return;
        }
        isProcessingClick = true;

        try
        {
            // The current connection state picks the direction: disconnected means connect with
            // the entered values, connected means disconnect.
            if (!IsServerRunning)
            {
                // 获取并校验输入
                string targetIP = IPInputField.text.Trim();
                if (string.IsNullOrEmpty(targetIP))
                {
                    Debug.LogWarning("❌ IP地址不能为空！");
                    // The finally block still runs on these early returns, so the delay coroutine
                    // also starts and clears the guard a second time.
                    ServerToggleBtn.interactable = true;
                    isProcessingClick = false;
                    return;
                }

                if (!IsValidIPv4(targetIP))
                {
                    Debug.LogWarning("❌ 请输入合法的IPv4地址（例：127.0.0.1）！");
                    ServerToggleBtn.interactable = true;
                    isProcessingClick = false;
                    return;
                }

                string portStr = PortInputField.text.Trim();
                // For example, "8080" passes, while "0" and "70000" fail the range check and "80a"
                // fails to parse.
                if (string.IsNullOrEmpty(portStr) || !int.TryParse(portStr, out int port) || port < 1 || port > 65535)
                {
                    Debug.LogWarning("❌ 端口号必须是1~65535的纯数字！");
                    ServerToggleBtn.interactable = true;
                    isProcessingClick = false;
                    return;
                }

                // 调用NetworkManager封装方法
                string result = networkManager.ConnectServer(targetIP, port);
                Debug.Log("📌 连接结果：" + result);
            }
            else
            {
                string result = networkManager.DisconnectServer();
                Debug.Log("📌 断开结果：" + result);
            }
        }
        catch (Exception e)
        {
            // Exceptions from connecting or disconnecting are only logged and not rethrown, so the
            // click handler always completes.
            Debug.LogError($"❌ 操作异常: {e.Message}");
        }
        finally
        {
            // Runs on every path past the null checks, so the guard is always released after the
            // delay.
            StartCoroutine(EnableButtonAfterDelay());
        }
    }    /// <summary>
    /// 【重点】延迟后重新启用按钮并更新状态
    /// </summary>
    IEnumerator EnableButtonAfterDelay(float delay = 0.05f)
    {
        // The default delay is 0.05 s.
        yield return new WaitForSeconds(delay);
        if (ServerToggleBtn != null)
        {
            ServerToggleBtn.interactable = true;
            UpdateButtonState();
        }
        isProcessingClick = false;
        Debug.Log("✅ 按钮已重新启用");
    }
    
    /// <summary>
    /// 设置按钮颜色
    /// </summary>
    void SetButtonColor(Color targetColor)
    {
        if (ServerToggleBtn == null)
        {
            return;
        }
        
        // 创建新的颜色块
        var newColorBlock = originColorBlock;
        newColorBlock.normalColor = targetColor;
        // Color multiplication scales alpha too. With the run color (0, 0.6, 1, 1), the highlight
        // becomes (0, 0.69, 1.15, 1.15) and the pressed color (0, 0.51, 0.85, 0.85), which is
        // slightly transparent.
        newColorBlock.highlightedColor = targetColor * 1.15f;
        newColorBlock.pressedColor = targetColor * 0.85f;
        newColorBlock.disabledColor = targetColor * 0.6f;
        
        // 调整参数确保颜色正确应用
        newColorBlock.colorMultiplier = 1f;
        // A very short fade makes color changes appear almost immediately.
        newColorBlock.fadeDuration = 0.02f;
        
        // 应用到按钮
        ServerToggleBtn.colors = newColorBlock;
        
        // 同时设置Image组件的颜色
        Image btnImage = ServerToggleBtn.GetComponent<Image>();
        if (btnImage != null)
        {
            // The Image's own color is also set, not just the ColorBlock tint.
            btnImage.color = targetColor;
        }
    }
    /// <summary>
    /// 设置输入框状态
    /// </summary>
    void SetInputFieldInteractable(bool isInteractable)
    {
        if (IPInputField != null)
        {
            IPInputField.interactable = isInteractable;
            IPInputField.image.color = isInteractable ? Color.white : new Color(0.8f, 0.8f, 0.8f, 1f);
        }
        
        if (PortInputField != null)
        {
            PortInputField.interactable = isInteractable;
            PortInputField.image.color = isInteractable ? Color.white : new Color(0.8f, 0.8f, 0.8f, 1f);
        }
    }
    
    /// <summary>
    /// IPv4合法性正则校验
    /// </summary>
    bool IsValidIPv4(string ip)
    {
        string pattern = @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
        return System.Text.RegularExpressions.Regex.IsMatch(ip, pattern);
    }
}
