using System;
using System.Buffers.Binary;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

// The algorithm app's end of a loopback socket, on a free port.
public sealed class Server : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free loopback port.
    /// </summary>
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    TcpClient client;

    public Server() => listener.Start();

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>
    /// The first use blocks in Accept until the player connects. Later uses reuse that client.
    /// </summary>
    NetworkStream Stream => (client ??= listener.AcceptTcpClient()).GetStream();

    // The player connects to it from the network panel.
    public void Connect(Play play)
    {
        play.Input($"port {Port}", "click");
        // The click happens first, so the accept here finds the player's connection. The timeout
        // makes Receive fail instead of hanging.
        Stream.ReadTimeout = 5000;
    }

    public static byte[] Packet(string json)
    {
        var body = Encoding.UTF8.GetBytes(json);
        var packet = new byte[4 + body.Length];
        // Header: body length in UTF-8 bytes, big-endian. "{}" becomes 00 00 00 02 7B 7D.
        BinaryPrimitives.WriteUInt32BigEndian(packet, (uint)body.Length);
        body.CopyTo(packet, 4);
        return packet;
    }

    // Every packet in one write.
    public void Send(params string[] jsons) => Write(jsons.SelectMany(Packet).ToArray());

    // Device commands as the algorithm app sends them; returns once the player has carried them out.
    public void Command(Play play, params string[] data)
    {
        // The target is counted before sending, so executions logged earlier cannot satisfy the
        // wait.
        int done = play.Count("⚙️ 执行IPC设备指令") + data.Length;
        Send(data.Select(d => $"{{\"msg\":\"ipc_algorithm_test\",\"result_args\":{{\"data\":\"{d}\"}}}}").ToArray());
        Xunit.Assert.True(play.Until(() => play.Count("⚙️ 执行IPC设备指令") == done));
    }

    public void Write(byte[] bytes) => Stream.Write(bytes);

    public string Receive()
    {
        var head = new byte[4];
        Stream.ReadExactly(head);
        // The header is read unsigned, matching how Packet writes it.
        var body = new byte[BinaryPrimitives.ReadUInt32BigEndian(head)];
        Stream.ReadExactly(body);
        return Encoding.UTF8.GetString(body);
    }

    public void Dispose()
    {
        client?.Dispose();
        listener.Stop();
    }
}
