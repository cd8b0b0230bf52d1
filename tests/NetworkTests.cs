/*
 * Exercises the TCP link between the player and a loopback Server: connecting from the panel,
 * reading framed packets, JSON commands, device routing and restoring the window on disconnect.
 * Each packet is a four-byte big-endian length followed by a UTF-8 JSON body. The player reads on
 * another thread and handles parsed commands on its frame loop, so tests step frames with
 * Play.Until, or use SpinUntil, which runs no frames, where handling must not run yet.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    /// <summary>
    /// A minimal algorithm result; each handled one logs Handled once, so counting Handled counts
    /// handled packets.
    /// </summary>
    const string Result = "{\"msg\":\"ipc_algorithm_result\"}";
    const string Handled = "📥 解析服务端指令: msg = ipc_algorithm_result";

    static bool Connected => NetworkManager.Instance.IsConnected;

    [Fact]
    public void PanelConnectsThenDisconnects()
    {
        using var play = new Play();
        using var server = new Server();
        var ui = Play.Find<NetworkUIController>();
        server.Connect(play);
        Assert.Contains($"✅ TCP客户端连接成功！服务端地址：127.0.0.1:{server.Port}", play.Log);
        Assert.True(Connected);
        Assert.Equal(new Color(0f, 0.6f, 1f, 1f), ui.ServerToggleBtn.image.color);
        Assert.False(ui.IPInputField.interactable || ui.PortInputField.interactable);

        play.Frames(10);
        play.Input("click");
        Assert.Contains("ℹ️ TCP客户端已断开连接！", play.Log);
        Assert.False(Connected);
        Assert.Equal(Color.white, ui.ServerToggleBtn.image.color);
        Assert.True(ui.IPInputField.interactable && ui.PortInputField.interactable);
    }

    [Fact]
    public void PanelRefusesBadAddressesAndReportsAFailedConnect()
    {
        using var play = new Play();
        // Each click uses the fields as set so far: an empty IP, an out-of-range octet, then port
        // 0 and port abc, which both fail the port check, hence the count of 2. None of them may
        // start a connection.
        play.Input("ip ", "click", "ip 300.1.2.3", "click", "ip 127.0.0.1", "port 0", "click", "port abc", "click");
        Assert.Contains("❌ IP地址不能为空！", play.Log);
        Assert.Contains("❌ 请输入合法的IPv4地址（例：127.0.0.1）！", play.Log);
        Assert.Equal(2, play.Count("❌ 端口号必须是1~65535的纯数字！"));
        Assert.DoesNotContain("正在连接服务端", play.Log);

        int port;
        // Disposing the server stops its listener, so the port it was given has nothing listening
        // and the connect attempt fails.
        using (var closed = new Server()) port = closed.Port;
        play.Input($"port {port}", "click");
        Assert.Contains("网络连接失败", play.Log);
        Assert.False(Connected);
    }

    [Fact]
    public void PacketsAreHandledInOrderOnThePlayerLoopTenAFrame()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        server.Send(Enumerable.Repeat(Result, 11).Append("{\"msg\":\"ipc_set_visible\",\"visible\":true}").ToArray());
        // Parsing happens off the player loop, so waiting without frames must see all 12 parsed
        // and none handled.
        Assert.True(SpinUntil(() => play.Count("✅ 解析出完整IPC JSON") == 12));
        Assert.Equal(0, play.Count(Handled));
        play.Frames(1);
        // Handling is capped per frame: frame one takes the first 10 results, frame two takes the
        // 11th and then set_visible, which the order check confirms comes last.
        Assert.Equal(10, play.Count(Handled));
        play.Frames(1);
        Assert.Equal(11, play.Count(Handled));
        Assert.True(play.Log.LastIndexOf(Handled) < play.Log.IndexOf("msg = ipc_set_visible"));
    }

    [Fact]
    public void PacketSplitAcrossTwoReadsIsHandledOnce()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        var packet = Server.Packet(Result);
        // Six bytes are the four-byte header plus two body bytes, so the first read holds an
        // incomplete packet that must be kept until the rest arrives.
        server.Write(packet[..6]);
        Assert.True(play.Until(() => play.Log.Contains("📥 收到原始IPC数据(6字节)")));
        server.Write(packet[6..]);
        Assert.True(play.Until(() => play.Count(Handled) == 1));
        // The extra frames show that the buffered half was not handled a second time.
        play.Frames(3);
        Assert.Equal(1, play.Count(Handled));
    }

    [Fact]
    public void TwoPacketsInOneReadAreBothHandled()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        server.Send("{\"msg\":\"ipc_set_visible\",\"visible\":true}", Result);
        Assert.True(play.Until(() => play.Count(Handled) == 1));
        // Both packets arrive in one read, yet each is parsed; Handled counts only the result, and
        // set_visible shows up separately.
        Assert.Equal(1, play.Count("📥 收到原始IPC数据"));
        Assert.Contains("显示窗口", play.Log);
    }

    [Fact]
    public void LengthPastIntMaxEndsTheReceiveLoopAndDisconnects()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        // Read big-endian, these bytes give 2147483644, which fits an int, but adding the four
        // header bytes would pass int.MaxValue by one.
        server.Write(new byte[] { 0x7F, 0xFF, 0xFF, 0xFC });
        Assert.True(play.Until(() => !Connected));
        Assert.Contains("IPC包头长度无效: 2147483644", play.Log);
        Assert.Contains("📡 停止接收服务端数据", play.Log);
    }

    [Fact]
    public void TextThatIsNotJsonIsLoggedAndTheConnectionStays()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        // A body that is not JSON is logged as a parse failure; the next valid packet is still
        // handled, and the link stays up.
        server.Send("not json");
        Assert.True(play.Until(() => play.Log.Contains("❌ 解析服务端指令失败")));
        server.Send(Result);
        Assert.True(play.Until(() => play.Count(Handled) == 1));
        Assert.True(Connected);
    }

    [Fact]
    public void UserInfoIsAnsweredWithThePlayersWindowHandle()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        server.Send("{\"msg\":\"ipc_user_info\",\"layout_type\":1}");
        Assert.True(play.Until(() => play.Log.Contains("✅ 解析ipc_user_info成功，layout_type同步为：1")));
        // Receive reads one framed reply and gives up after the five-second timeout that Connect
        // set; the handle must equal the foreground window's.
        Assert.Equal($"{{\"msg\":\"ipc_user_info\",\"window\":{User32.GetForegroundWindow()}}}", server.Receive());
    }

    [Fact]
    public void SetVisibleHidesThenShowsTheWindow()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        server.Send("{\"msg\":\"ipc_set_visible\",\"visible\":false}");
        Assert.True(play.Until(() => play.Log.Contains("✅ [EXE程序] 窗口状态切换成功 → 隐藏窗口")));
        Assert.False(Visible);
        server.Send("{\"msg\":\"ipc_set_visible\",\"visible\":true}");
        Assert.True(play.Until(() => play.Log.Contains("✅ [EXE程序] 窗口状态切换成功 → 显示窗口")));
        Assert.True(Visible);
    }

    [Fact]
    public void AlgorithmResultIsLogged()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        server.Send(Result);
        Assert.True(play.Until(() => play.Log.Contains("📊 收到算法在线模式指令: ipc_algorithm_result")));
    }

    [Fact]
    public void CommandsAreRoutedToEveryRegisteredDeviceAndBadOnesAnswered()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        server.Send("{\"msg\":\"ipc_algorithm_test\",\"result_args\":{\"data\":\"abc\"}}");
        Assert.True(play.Until(() => play.Log.Contains("⚠️ 未识别的IPC指令: abc")));

        foreach (var device in new[] { "light", "airconditioner", "tv", "curtain", "crystalball" })
        {
            // RouteCommand is called straight from the test thread, and every listed device name
            // must reach its handler with the routed log line.
            CommandRouter.Instance.RouteCommand(new DeviceCommand { device = device, command = "get_status" });
            Assert.Contains($"命令已路由到 {device}: get_status", play.Log);
        }
        CommandRouter.Instance.RouteCommand(new DeviceCommand { device = "Fridge", command = "open" });
        // The unknown device is reported in lower case, as the error JSON shows.
        Assert.Contains("\"status\":\"error\",\"message\":\"未知设备类型: fridge\"", play.Log);
        CommandRouter.Instance.RouteCommand(new DeviceCommand { device = "", command = "open" });
        Assert.Contains("无效的命令格式", play.Log);
    }

    [Fact]
    public void DisconnectRestoresTheEmbeddedWindow()
    {
        using var play = new Play();
        using var server = new Server();
        var window = User32.GetForegroundWindow();
        int style = User32.GetWindowLong(window, User32.GwlStyle);
        server.Connect(play);
        server.Send("{\"msg\":\"ipc_user_info\",\"layout_type\":1}");
        Assert.True(play.Until(() => play.Log.Contains("✅ 解析ipc_user_info成功")));
        // The algorithm app embeds the window: a parent, no frame, hidden.
        User32.SetParent(window, 0x4242);
        User32.SetWindowLong(window, User32.GwlStyle, style & ~0x00CF0000);
        User32.ShowWindow(window, 0);

        play.Frames(10);
        play.Input("click");
        Assert.Contains("✅ [EXE程序] 窗口恢复完成", play.Log);
        Assert.Equal(style, User32.GetWindowLong(window, User32.GwlStyle));
        // SetParent returns the prior parent, so expecting 0 checks that the restore left the
        // window without one.
        Assert.Equal(0, User32.SetParent(window, 0));
        Assert.True(Visible);
    }

    [Fact]
    public void ServerClosingDisconnectsOnThePlayerLoopAndRestoresTheWindow()
    {
        using var play = new Play();
        using var server = new Server();
        server.Connect(play);
        int thread = 0;
        // The handler records the thread it runs on. Until steps frames on the test thread, so a
        // match shows the event was raised from the frame loop and not from the reading thread.
        NetworkManager.Instance.OnServerDisconnected += () => thread = Environment.CurrentManagedThreadId;
        server.Dispose();
        Assert.True(play.Until(() => !Connected));
        Assert.Contains("ℹ️ 服务端主动断开连接", play.Log);
        Assert.Equal(Environment.CurrentManagedThreadId, thread);
        Assert.Contains("✅ [EXE程序] 窗口恢复完成", play.Log);
    }

    /// <summary>
    /// Waits up to 5000 ms without stepping frames, for work done off the player loop.
    /// </summary>
    static bool SpinUntil(Func<bool> done) => System.Threading.SpinWait.SpinUntil(done, 5000);
    /// <summary>
    /// Tests one style bit of the foreground window, the bit the hide and show test expects cleared
    /// and then set.
    /// </summary>
    static bool Visible => (User32.GetWindowLong(User32.GetForegroundWindow(), User32.GwlStyle) & 0x10000000) != 0;
}
