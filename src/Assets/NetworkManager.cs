/*
 * Runs a TCP client that exchanges length-prefixed UTF-8 JSON messages with a server and turns
 * them into window actions and device commands. ConnectServer opens the socket and starts a
 * background thread, which appends incoming chunks to a shared MemoryStream; ParseIPCPacket cuts
 * complete frames out of that stream and queues them. Update drains the queue on the main thread
 * and dispatches each message through OnServerData to show or hide the window, send a handle
 * reply, or route a device command through CommandRouter. The receive thread never disconnects
 * itself: it sets a flag, and Update performs the disconnect, which restores the saved window
 * style and detaches the window from any parent. ThreadSafeQueue is the handoff between the two
 * threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using System.Runtime.InteropServices;

/// <summary>
/// Works as a scene singleton through Instance. The receive thread and the main thread share
/// tcpClient, networkStream, isConnected (guarded by lockObj) and ipcRecvBuffer (locked on itself).
/// </summary>
public class NetworkManager : MonoBehaviour
{
    #region WindowsApi系统接口_兼容Unity2022.3.1f1c1
    /// <summary>
    /// Win32 window functions, called only outside the editor, on the handle that
    /// GetUnityWindowHandle obtains.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll", EntryPoint = "SetParent")]
    private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

    [DllImport("user32.dll", EntryPoint = "UpdateWindow")]
    private static extern bool UpdateWindow(IntPtr hWnd);

    /// <summary>
    /// Index for GetWindowLong and SetWindowLong that reads or replaces the window style bits;
    /// Start reads it, and ExitFollowServerWindow writes it back.
    /// </summary>
    private const int GWL_STYLE = -16;
    private const int WS_CAPTION = 0x00C00000;
    private const int WS_THICKFRAME = 0x00040000;
    private const int WS_SYSMENU = 0x00080000;
    private const int WS_MINIMIZEBOX = 0x00020000;
    private const int WS_MAXIMIZEBOX = 0x00010000;
    private static readonly IntPtr HWND_TOP = IntPtr.Zero;
    private const uint SWP_NOZORDER = 0x0004;
    private const uint SWP_NOACTIVATE = 0x0010;
    private const int SW_SHOW = 5;
    private const int SW_RESTORE = 9;
    #endregion

    #region 网络核心配置
    /// <summary>
    /// bufferSize is the length of the chunk array each receive thread allocates. It caps a single
    /// Read, not a message, because frames larger than it are assembled across reads.
    /// </summary>
    [Header("网络配置-无需手动填写，由UI传入")]
    [SerializeField] public int bufferSize = 1024;
    //C#指定
    public static NetworkManager Instance { get; private set; }
    /// <summary>
    /// Raised by ConnectServer on the caller's thread, after the receive thread has started.
    /// </summary>
    public event Action OnServerConnected;
    /// <summary>
    /// Raised by DisconnectServer before the window is restored; disconnects begun by the receive
    /// thread reach it through Update.
    /// </summary>
    public event Action OnServerDisconnected;
    /// <summary>
    /// Raised by ProcessMsgQueue on the main thread with each raw JSON frame, after OnServerData
    /// has handled it.
    /// </summary>
    public event Action<string> OnRecvServerMsg;
    //网络
    private TcpClient tcpClient;
    /// <summary>
    /// DisconnectServer drops this reference without joining; the thread ends on its own once
    /// IsConnected is false or its stream is closed.
    /// </summary>
    private Thread clientThread;
    private NetworkStream networkStream;
    private volatile bool receiveStopped = false; // 接收线程已退出，待主线程断开
    /// <summary>
    /// serverIP and serverPort are overwritten only after a new address passes validation, and the
    /// already-connected message reports them.
    /// </summary>
    public string serverIP = "127.0.0.1";
    public int serverPort = 8000;
    /// <summary>
    /// Every read and write goes through lockObj, so the receive loop sees DisconnectServer's false
    /// on its next condition check.
    /// </summary>
    public bool IsConnected {
        get { lock (lockObj) return isConnected; }
        private set { lock (lockObj) isConnected = value; }
    }
    private bool isConnected = false;
    //自己
    private int unityWindowHandle = 0;
    /// <summary>
    /// Style bits saved in Start outside the editor; the value stays 0 otherwise.
    /// </summary>
    private int originWindowStyle = 0;
    /// <summary>
    /// Replaced by each ipc_user_info message; only the value 1 makes ExitFollowServerWindow resize
    /// and center the window.
    /// </summary>
    public int layout_type = 1;
    //线程锁
    private readonly object lockObj = new object();
    //IPC
    private MemoryStream ipcRecvBuffer = new MemoryStream();
    /// <summary>
    /// Carries complete JSON strings from the receive thread to Update; it is cleared on
    /// disconnect, so undelivered messages are dropped.
    /// </summary>
    private ThreadSafeQueue<string> msgQueue = new ThreadSafeQueue<string>();
    /// <summary>
    /// Minimal shape parsed from every frame just to pick a handler by its msg value; the matching
    /// class below is then parsed from the same text.
    /// </summary>
    [Serializable]
    public class JsonProtocolMsg
    {
        public string msg;
    }
    [Serializable]
    public class JsonProtocolCmd
    {
        public string device;
        public string command;
        public string param;
    }
    /// <summary>
    /// Payload of ipc_set_visible; if visible is absent, JsonUtility leaves it false and the window
    /// is hidden.
    /// </summary>
    [Serializable]
    public class JsonProtocolVisible
    {
        public string msg;
        public bool visible;
    }
    /// <summary>
    /// Payload of ipc_user_info; a missing layout_type parses as 0.
    /// </summary>
    [Serializable]
    public class JsonProtocolUserInfo
    {
        public string msg;
        public int layout_type;
    }
    
    [Serializable] public class JsonResultArgs {
        public string data;
    }

    /// <summary>
    /// Payload of ipc_algorithm_test, with the command text nested in result_args.data;
    /// ParseIpcData checks result_args before reading it.
    /// </summary>
    [Serializable] public class JsonProtocolAlgorithmTest {
        public string msg;
        public JsonResultArgs result_args;
    }

    //Python程序json格式定义
    //{"msg":"ipc_user_info","window":12345}
    [Serializable]
    public class JsonSendUserInfo
    {
        public string msg = "ipc_user_info";
        /// <summary>
        /// Filled with unityWindowHandle, so the server receives a fallback number when no real
        /// handle was found.
        /// </summary>
        public int window;
    }
    #endregion

    #region 网络启动优化
    /// <summary>
    /// Keeps the first instance. A later copy destroys its whole GameObject and returns before
    /// touching Instance, and the kept instance survives scene loads.
    /// </summary>
    private void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        UnityEngine.Debug.Log("✅ NetworkManager初始化完成");
    }
    void Start() {
        UnityEngine.Debug.Log("TCP客户端初始化完成，等待配置服务端IP和端口后手动连接");
        // Values under 256 fall back to 1024; for example, 100 becomes 1024 and 512 is kept.
        if (bufferSize < 256) bufferSize = 1024;
        unityWindowHandle = GetUnityWindowHandle();
        UnityEngine.Debug.Log($"🖥️ 当前窗口句柄: {unityWindowHandle} | 运行环境: {(Application.isEditor ? "Unity编辑器[模拟句柄]" : "独立EXE程序[真实句柄]")}");
        // The original style is captured once at startup so ExitFollowServerWindow can write it
        // back; nothing is saved in the editor.
        if (!Application.isEditor && unityWindowHandle != 0) {
            IntPtr exeHwnd = new IntPtr(unityWindowHandle);
            originWindowStyle = GetWindowLong(exeHwnd, GWL_STYLE);
            UnityEngine.Debug.Log("✅ 已保存窗口原始默认样式，为后续恢复做准备");
        }
        UnityEngine.Debug.Log("✅ NetworkManager启动完成，可以正常运行");
    }
    void OnDestroy() {
        // Also runs on a duplicate destroyed in Awake, where IsConnected is false, so it returns
        // at once.
        DisconnectServer();
    }
    void Update() {
        ProcessMsgQueue();
        // The flag is cleared before disconnecting so the next frame does not repeat the call; the
        // disconnect work itself stays on the main thread.
        if (receiveStopped) { receiveStopped = false; DisconnectServer(); }
    }
    #endregion

    #region 连接/断开
    /// <summary>
    /// Returns a status text instead of throwing: being already connected, an invalid IP or port, a
    /// timeout, or a caught exception each yield a message. Only success starts the receive thread
    /// and raises OnServerConnected. The caller is blocked for up to 3 seconds.
    /// </summary>
    public string ConnectServer(string ip, int port) {
        if (IsConnected) return $"已连接到服务端【{serverIP}:{serverPort}】，请勿重复连接！";
        if (!IsValidIP(ip)) return "错误：输入的IP地址【" + ip + "】格式不正确！";
        if (!IsValidPort(port)) return "错误：端口号必须在 1-65535 之间！";
        try {
            this.serverIP = ip;
            this.serverPort = port;
            Debug.Log($"正在连接服务端 {ip}:{port}...");
            tcpClient = new TcpClient();
            tcpClient.ReceiveTimeout = 3000;
            tcpClient.SendTimeout = 3000;
            // BeginConnect with a 3000 ms wait bounds the connect time; EndConnect then rethrows
            // any connect failure, which the SocketException handler turns into a message.
            var connectResult = tcpClient.BeginConnect(ip, port, null, null);
            var waitResult = connectResult.AsyncWaitHandle.WaitOne(3000);
            if (!waitResult) {
                tcpClient.Close();
                return $"连接超时！服务端【{ip}:{port}】未响应";
            }
            tcpClient.EndConnect(connectResult);

            if (!tcpClient.Connected) {
                tcpClient.Close();
                return "连接失败！";
            }
            networkStream = tcpClient.GetStream();
            // IsConnected must be true before the thread starts, because the receive loop exits at
            // once while it is false.
            IsConnected = true;
            clientThread = new Thread(ReceiveServerData) {
                IsBackground = true,
                Name = "ServerDataReceiver",
                Priority = System.Threading.ThreadPriority.BelowNormal
            };
            clientThread.Start();
            string connSuccessMsg = $"✅ TCP客户端连接成功！服务端地址：{ip}:{port}";
            Debug.Log(connSuccessMsg);
            OnServerConnected?.Invoke();
            return connSuccessMsg;
        } catch (SocketException ex) {
            string netErr = $"网络连接失败: {ex.SocketErrorCode} - {ex.Message}";
            Debug.LogError($"❌ {netErr}");
            // The client is closed, but the field stays set; IsConnected is still false, so the
            // next ConnectServer replaces it.
            tcpClient?.Close();
            return netErr;
        } catch (Exception e) {
            string err = "连接服务端失败: " + e.Message;
            Debug.LogError($"❌ {err}");
            tcpClient?.Close();
            return err;
        }
    }
    public string DisconnectServer() {
        if (!IsConnected) return "未连接服务端，无需断开！";
        try {
            Debug.Log("正在断开连接...");
            // Clearing the flag first stops the receive loop and suppresses its exception logging.
            // The 50 ms sleep gives the thread time to notice before the stream is closed under
            // it, and closing makes any pending Read fail so the thread ends.
            IsConnected = false;
            Thread.Sleep(50);
            if (networkStream != null) { networkStream.Close(); networkStream = null; }
            if (tcpClient != null) { tcpClient.Close(); tcpClient = null; }
            clientThread = null;
            // Dropping queued messages and buffered partial frames means a later connection starts
            // from an empty parse state.
            msgQueue.Clear();
            lock (ipcRecvBuffer) ipcRecvBuffer.SetLength(0);
            string disMsg = "ℹ️ TCP客户端已断开连接！";
            Debug.Log(disMsg);
            OnServerDisconnected?.Invoke();
            // Called in both the success path and the error path, so the window is restored even
            // if closing the socket threw.
            ExitFollowServerWindow();
            return disMsg;
        } catch (Exception e) {
            string err = "断开连接失败: " + e.Message;
            Debug.LogError($"❌ {err}");
            ExitFollowServerWindow();
            return err;
        }
    }
    #endregion

    #region 改进指令发送（使用 NetworkStream 直接发送）
    /// <summary>
    /// Frames the text as a 4-byte big-endian length followed by the UTF-8 bytes, the same layout
    /// ParseIPCPacket reads; for example, "{}" is 2 bytes and is sent as 00 00 00 02 7B 7D.
    /// </summary>
    public void SendToServer(string jsonStr) {
        // When not connected, the message is dropped with a warning; nothing is kept for later.
        if (!IsConnected || tcpClient == null || !tcpClient.Connected || networkStream == null) {
            Debug.LogWarning("⚠️ 未连接服务端，发送数据失败");
            return;
        }
        try {
            byte[] sendData = Encoding.UTF8.GetBytes(jsonStr);
            // The length counts UTF-8 bytes, not characters, so non-ASCII text yields a header
            // larger than jsonStr.Length.
            byte[] headBytes = BitConverter.GetBytes((uint)sendData.Length);
            if (BitConverter.IsLittleEndian) Array.Reverse(headBytes);
            byte[] finalData = new byte[4 + sendData.Length];
            Buffer.BlockCopy(headBytes, 0, finalData, 0, 4);
            Buffer.BlockCopy(sendData, 0, finalData, 4, sendData.Length);

            // Writes on the calling thread with the 3000 ms send timeout; any failure calls
            // DisconnectServer, which raises events and moves the window.
            networkStream.Write(finalData, 0, finalData.Length);
            networkStream.Flush();
            Debug.Log($"📤 发送IPC数据到服务端: {jsonStr} (包头长度: {sendData.Length})");
        } catch (Exception e) {
            Debug.LogError($"❌ 发送数据失败: {e.Message}");
            DisconnectServer();
        }
    }
    #endregion

    #region 改进接收逻辑
    /// <summary>
    /// 改进的接收线程：独立且健壮
    /// </summary>
    private void ReceiveServerData() {
        // The loop ends when IsConnected turns false, the socket is no longer connected, Read
        // returns 0, or any exception occurs, including the InvalidDataException from
        // ParseIPCPacket.
        Debug.Log("📡 开始接收服务端IPC数据...");
        // Allocated once per thread and reused; each Read copies at most bufferSize bytes.
        byte[] buffer = new byte[bufferSize];
        while (IsConnected && tcpClient != null && tcpClient.Connected) {
            try {
                if (networkStream == null || !networkStream.CanRead) {
                    Debug.LogWarning("网络流不可读");
                    break;
                }
                // 检查数据可用性（可读却无数据：服务端已断开，交给下面的Read返回0）
                if (!networkStream.DataAvailable && !tcpClient.Client.Poll(0, SelectMode.SelectRead)) {
                    Thread.Sleep(5);
                    continue;
                }
                // Read blocks until some data arrives; a receive timeout surfaces as IOException
                // and also ends the loop.
                int len = networkStream.Read(buffer, 0, buffer.Length);
                if (len <= 0) {
                    Debug.Log("ℹ️ 服务端主动断开连接");
                    break;
                }
                // Appends at the end, then rewinds, because ParseIPCPacket expects the unparsed
                // bytes to start at position 0.
                lock (ipcRecvBuffer) {
                    ipcRecvBuffer.Seek(0, SeekOrigin.End);
                    ipcRecvBuffer.Write(buffer, 0, len);
                    ipcRecvBuffer.Seek(0, SeekOrigin.Begin);
                }
                Debug.Log($"📥 收到原始IPC数据({len}字节)，缓存总长度: {ipcRecvBuffer.Length}");
                ParseIPCPacket();
            } catch (IOException ioEx) {
                if (IsConnected) {
                    Debug.LogWarning($"ℹ️ 网络连接异常: {ioEx.Message}");
                }
                break;
            } catch (ObjectDisposedException) {
                break;
            } catch (Exception e) {
                if (IsConnected) {
                    Debug.LogError($"❌ 接收数据异常: {e.Message}");
                }
                break;
            }
        }
        Debug.Log("📡 停止接收服务端数据");
        // 断开事件与窗口恢复调用Unity接口，须在主线程执行：交给Update断开
        if (IsConnected) receiveStopped = true;
    }

    /// <summary>
    /// 解析IPC分片包
    /// </summary>
    private void ParseIPCPacket() {
        // Cuts out as many complete frames as the buffer holds: it reads the 4-byte big-endian
        // length, stops if the body is incomplete, and otherwise queues the body as UTF-8 and
        // moves the remaining bytes to the front. For example, 00 00 00 0B followed by the 11
        // bytes {"msg":"x"} and 3 more bytes queues one string and keeps 3 bytes.
        lock (ipcRecvBuffer) {
            while (ipcRecvBuffer.Length >= 4) {
                ipcRecvBuffer.Seek(0, SeekOrigin.Begin);
                byte[] headLenBytes = new byte[4];
                ipcRecvBuffer.Read(headLenBytes, 0, 4);
                if (BitConverter.IsLittleEndian) Array.Reverse(headLenBytes);
                uint fullPackLen = BitConverter.ToUInt32(headLenBytes, 0);
                // Rejects lengths that cannot be cast to int for the body array. The whole buffer
                // is discarded because the start of the next frame is unknown, and the throw ends
                // the receive thread, which then requests a disconnect.
                if (fullPackLen > int.MaxValue - 4) {
                    ipcRecvBuffer.SetLength(0);
                    throw new InvalidDataException($"IPC包头长度无效: {fullPackLen}");
                }
                // On a partial body, rewinds and waits, so the header is read again once more
                // bytes arrive; 4 plus a uint is computed as long, so the sum cannot wrap.
                if (ipcRecvBuffer.Length < 4 + fullPackLen) {
                    ipcRecvBuffer.Seek(0, SeekOrigin.Begin);
                    break;
                }
                byte[] jsonBytes = new byte[fullPackLen];
                ipcRecvBuffer.Read(jsonBytes, 0, (int)fullPackLen);
                string jsonStr = Encoding.UTF8.GetString(jsonBytes);
                Debug.Log($"✅ 解析出完整IPC JSON: {jsonStr}");
                msgQueue.Enqueue(jsonStr);
                // Copying the tail out and rewriting it puts the next header back at offset 0 for
                // the following iteration.
                byte[] remain = new byte[ipcRecvBuffer.Length - ipcRecvBuffer.Position];
                ipcRecvBuffer.Read(remain, 0, remain.Length);
                ipcRecvBuffer.SetLength(0);
                ipcRecvBuffer.Write(remain, 0, remain.Length);
            }
        }
    }
    #endregion

    #region 主线程处理消息队列（限流防止UI卡顿）
    /// <summary>
    /// Handles at most 10 messages per frame and leaves the rest queued; for example, 25 queued
    /// messages are handled as 10, 10 and 5 over three frames.
    /// </summary>
    private void ProcessMsgQueue() {
        const int maxProcessPerFrame = 10;
        int processed = 0;
        while (processed < maxProcessPerFrame && msgQueue.TryDequeue(out string jsonStr)) {
            // Internal handling runs before external subscribers see the message.
            OnServerData(jsonStr);
            OnRecvServerMsg?.Invoke(jsonStr);
            processed++;
        }
    }
    #endregion

    #region 指令解析 + 显示隐藏 + 发送句柄
    /// <summary>
    /// Parses msg first, then parses the same JSON again into the type that msg names. Empty or
    /// unknown msg values are ignored, and a parse exception is logged without stopping the queue.
    /// </summary>
    private void OnServerData(string jsonStr) {
        try {
            JsonProtocolMsg jMsg = JsonUtility.FromJson<JsonProtocolMsg>(jsonStr);
            string msgType = jMsg.msg;
            if (string.IsNullOrEmpty(msgType)) return;
            Debug.Log($"📥 解析服务端指令: msg = {msgType}");
            // ipc_algorithm_result is only logged.
            if (msgType == "ipc_algorithm_result") {
                Debug.Log($"📊 收到算法在线模式指令: {msgType}");
           } else if (msgType == "ipc_set_visible") {
                JsonProtocolVisible jVis = JsonUtility.FromJson<JsonProtocolVisible>(jsonStr);
                SetShow(jVis.visible);
            } else if (msgType == "ipc_user_info") {
                // A failed parse still replies with the window handle, through IpcUserInfo(0).
                try
                {
                    var userInfoData = JsonUtility.FromJson<JsonProtocolUserInfo>(jsonStr);
                    layout_type = userInfoData.layout_type;
                    IpcUserInfo(layout_type);
                    Debug.Log($"✅ 解析ipc_user_info成功，layout_type同步为：{layout_type}");
                }
                catch (Exception parseEx)
                {
                    Debug.LogError($"⚠️ 解析ipc_user_info指令失败：{parseEx.Message}，原始JSON：{jsonStr}");
                    IpcUserInfo(0);
                }
            } else if (msgType == "ipc_algorithm_test") {
                JsonProtocolAlgorithmTest jsonTestData = JsonUtility.FromJson<JsonProtocolAlgorithmTest>(jsonStr);
                ParseIpcData(jsonTestData);
            }
        } catch (Exception e) {
            Debug.LogError($"❌ 解析服务端指令失败: {e.Message} | {jsonStr}");
        }
    }
    /// <summary>
    /// Passes 0 (hide) or SW_SHOW to ShowWindow; in the editor, or with the 888888 fallback handle,
    /// it only logs.
    /// </summary>
    private void SetShow(bool visible) {
        if (Application.isEditor) {
            Debug.Log($"🖥️ [Unity编辑器] 模拟窗口{(visible ? "显示" : "隐藏")} → 无实际操作");
            return;
        }
        try {
            IntPtr unityHwnd = new IntPtr(unityWindowHandle);
            if (unityHwnd != IntPtr.Zero && unityHwnd != (IntPtr)888888) {
                ShowWindow(unityHwnd, visible ? SW_SHOW : 0);
                Debug.Log($"✅ [EXE程序] 窗口状态切换成功 → {(visible ? "显示窗口" : "隐藏窗口")}");
            } else {
                Debug.LogWarning("⚠️ Unity窗口句柄为空，窗口状态切换失败");
            }
        } catch (Exception e) {
            Debug.LogError($"❌ 窗口状态切换异常: {e.Message}");
        }
    }
    
    /// <summary>
    /// Replies with msg ipc_user_info and the current window handle through SendToServer, and skips
    /// the reply when not connected.
    /// </summary>
    private void IpcUserInfo(int layout_type) {
        if (!IsConnected) {
            Debug.LogWarning("⚠️ IpcUserInfo：未连接服务端，跳过发送窗口句柄");
            return;
        }
        string sendJson = JsonUtility.ToJson(new JsonSendUserInfo {
            msg = "ipc_user_info",
            window = unityWindowHandle
        });
        SendToServer(sendJson);
        Debug.Log($"📤 发送窗口句柄信息 → {sendJson} (句柄: {unityWindowHandle})");
    }
    #endregion

    #region IPC设备指令 + 响应
    /// <summary>
    /// Takes the command text from result_args.data; null or empty text is dropped without a
    /// warning.
    /// </summary>
    private void ParseIpcData(JsonProtocolAlgorithmTest ipcData) {
        if (ipcData.result_args == null) {
            Debug.LogWarning("⚠️ 服务端指令无result_args字段");
            return;
        }
        string cmd = ipcData.result_args.data;
        if (!string.IsNullOrEmpty(cmd)) {
            ExecuteIpcCommand(cmd);
            Debug.Log($"⚙️ 执行IPC设备指令: {cmd}");
        }
    }
    /// <summary>
    /// Text that parses as an int becomes a crystalball set_score command whose param is the
    /// normalized number; for example, "+07" gives param "7". Other text is looked up in a fixed
    /// label table that sets device and command but not param. Unknown labels are logged and not
    /// routed.
    /// </summary>
    private void ExecuteIpcCommand(string cmd) {
        if (CommandRouter.Instance == null) {
            Debug.LogError("❌ CommandRouter未初始化，无法执行设备指令");
            return;
        }
        DeviceCommand newCmd = new DeviceCommand();
        int score;
        if (int.TryParse(cmd, out score)) {
            newCmd.device = "crystalball";
            newCmd.command = "set_score";
            newCmd.param = score.ToString();
            Debug.Log("解析水晶球分数指令==============" + score.ToString());
            CommandRouter.Instance.RouteCommand(newCmd);
            return;
        }
        switch (cmd) {
            case "灯1开关": newCmd.device = "light"; newCmd.command = "toggle_spot_lights_1"; break;
            case "灯2开关": newCmd.device = "light"; newCmd.command = "toggle_spot_lights_2"; break;
            case "灯3开关": newCmd.device = "light"; newCmd.command = "toggle_spot_lights_34"; break;
            case "灯4开关": newCmd.device = "light"; newCmd.command = "toggle_ceiling_light"; break;
            case "空调开关": newCmd.device = "airconditioner"; newCmd.command = "toggle_air_conditioner"; break;
            case "模式切换": newCmd.device = "airconditioner"; newCmd.command = "toggle_air_mode"; break;
            case "温度+": newCmd.device = "airconditioner"; newCmd.command = "temp_up"; break;
            case "温度-": newCmd.device = "airconditioner"; newCmd.command = "temp_down"; break;
            case "电视开关": newCmd.device = "tv"; newCmd.command = "toggle_power"; break;
            case "音量+": newCmd.device = "tv"; newCmd.command = "volume_up"; break;
            case "音量-": newCmd.device = "tv"; newCmd.command = "volume_down"; break;
            case "频道+": newCmd.device = "tv"; newCmd.command = "next_channel"; break;
            case "频道-": newCmd.device = "tv"; newCmd.command = "prev_channel"; break;
            case "窗帘开启": newCmd.device = "curtain"; newCmd.command = "toggle_curtain_open"; break;
            case "窗帘关闭": newCmd.device = "curtain"; newCmd.command = "toggle_curtain_close"; break;
            case "窗帘停止": newCmd.device = "curtain"; newCmd.command = "toggle_curtain_stop"; break;
            default:
                Debug.LogWarning($"⚠️ 未识别的IPC指令: {cmd}");
                return;
        }
        CommandRouter.Instance.RouteCommand(newCmd);
    }
    private DeviceCommand ParseJsonToCommand(string jsonStr) {
        return null;
    }

    /// <summary>
    /// Builds a status JSON text and writes it to the log; it does not call SendToServer.
    /// </summary>
    public void SendResponse(string status, string message) {
        try {
            string response = "{\"status\":\"" + status + "\",\"message\":\"" + message + "\"}";
            Debug.Log($"📌 指令执行结果: {response}");
        } catch (Exception e) {
            Debug.LogError($"❌ 记录响应失败: {e.Message}");
        }
    }
    #endregion

    #region 工具方法
    /// <summary>
    /// Accepts any text that IPAddress.TryParse accepts, including IPv6 forms; host names are
    /// rejected.
    /// </summary>
    private bool IsValidIP(string ip) {
        return IPAddress.TryParse(ip, out _);
    }
    private bool IsValidPort(int port) {
        return port >= 1 && port <= 65535;
    }
    /// <summary>
    /// In the editor, returns 999999. Otherwise FindWindow returns a top-level window of class
    /// UnityWndClass, which may belong to another Unity process, so its owning process id must
    /// match ours. No match, or any exception, returns 888888.
    /// </summary>
    private int GetUnityWindowHandle() {
        if (Application.isEditor) {
            return 999999;
        }
        try {
            int currentProcId = System.Diagnostics.Process.GetCurrentProcess().Id;
            IntPtr hWnd = FindWindow("UnityWndClass", null);
            if (hWnd != IntPtr.Zero) {
                GetWindowThreadProcessId(hWnd, out uint wndProcId);
                if (wndProcId == currentProcId) {
                    // In a 64-bit process, ToInt32 throws if the handle does not fit in 32 bits,
                    // and the catch turns that into 888888.
                    return hWnd.ToInt32();
                }
            }
            return 888888;
        } catch (Exception e) {
            Debug.LogWarning($"⚠️ 获取真实窗口句柄失败，使用兜底值: {e.Message}");
            return 888888;
        }
    }

    // Unity2022.3.1f1c1兼容：恢复窗口原始样式并脱离嵌入
    private void ExitFollowServerWindow() {
        if (Application.isEditor) {
            Debug.Log($"✅ [Unity编辑器] 模拟执行：脱离系统嵌入 → 恢复窗口原始样式 → layout_type={layout_type} → 重置尺寸1700x956 → 居中 → 强制显示窗口");
            return;
        }
        try {
            IntPtr unityHwnd = new IntPtr(unityWindowHandle);
            // Skips 0 and both fallback values, so only a real handle found at startup is touched.
            if (unityHwnd == IntPtr.Zero || unityHwnd == (IntPtr)888888 || unityHwnd == (IntPtr)999999) {
                Debug.LogWarning("⚠️ 窗口句柄无效，跳过窗口恢复操作");
                return;
            }
            // Writes back the style saved in Start; SetParent with a null parent then makes the
            // window top-level again.
            SetWindowLong(unityHwnd, GWL_STYLE, originWindowStyle);
            SetParent(unityHwnd, IntPtr.Zero);
            // Only layout 1 resizes the window to 1700x956 centered on the current resolution; for
            // example, 1920x1080 gives position (110, 62), and a smaller screen gives negative
            // offsets. SWP_NOZORDER makes SetWindowPos ignore HWND_TOP.
            if (layout_type == 1) {
                int targetWidth = 1700;
                int targetHeight = 956;
                int screenWidth = Screen.currentResolution.width;
                int screenHeight = Screen.currentResolution.height;
                int posX = (screenWidth - targetWidth) / 2;
                int posY = (screenHeight - targetHeight) / 2;
                SetWindowPos(unityHwnd, HWND_TOP, posX, posY, targetWidth, targetHeight, SWP_NOZORDER | SWP_NOACTIVATE);
            }
            // The window is shown and repainted in every layout, which also undoes a hide from
            // ipc_set_visible.
            ShowWindow(unityHwnd, SW_SHOW);
            UpdateWindow(unityHwnd);
            Debug.Log($"✅ [EXE程序] 窗口恢复完成 ✔️ 已脱离系统嵌入 → 恢复为独立窗口 | layout_type={layout_type}");
        } catch (Exception e) {
            Debug.LogError($"❌ 窗口恢复操作异常: {e.Message}");
        }
    }
    #endregion
}


/// <summary>
/// 线程安全的队列，支持多线程并发入队出队
/// </summary>
/// <typeparam name="T">队列元素类型</typeparam>
public class ThreadSafeQueue<T> {
    /// <summary>
    /// The same lock object guards the queue in every operation, so producer and consumer threads
    /// never touch it at the same time.
    /// </summary>
    private readonly Queue<T> queue = new Queue<T>();
    private readonly object lockObj = new object();

    /// <summary>
    /// 线程安全入队
    /// </summary>
    /// <param name="item">待入队元素</param>
    public void Enqueue(T item) {
        lock (lockObj) {
            queue.Enqueue(item);
        }
    }

    /// <summary>
    /// 线程安全出队，队列空时返回false
    /// </summary>
    /// <param name="item">出队元素（输出参数）</param>
    /// <returns>出队是否成功</returns>
    public bool TryDequeue(out T item) {
        // The count check and Dequeue share one lock, so two consumers cannot both take the last
        // item; when the queue is empty, item is default(T).
        lock (lockObj) {
            if (queue.Count > 0) {
                item = queue.Dequeue();
                return true;
            }
            item = default;
            return false;
        }
    }

    /// <summary>
    /// 清空队列（断开连接时调用）
    /// </summary>
    public void Clear() {
        // Discards all items without returning them.
        lock (lockObj) {
            queue.Clear();
        }
    }

    /// <summary>
    /// 获取队列当前长度
    /// </summary>
    public int Count {
        // The value can be outdated as soon as the lock is released.
        get {
            lock (lockObj) {
                return queue.Count;
            }
        }
    }
}
