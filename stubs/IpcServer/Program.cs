// Stand-in for the algorithm app (a separate Python program, not this one): a TCP server on
// 127.0.0.1 (port 8000, or the first argument). It sends each line of its standard input to the
// connected player as one packet (a 4-byte big-endian length, then the line's UTF-8 bytes) and
// prints each packet that the player sends as its text. See README.md.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

int port = args.Length > 0 ? int.Parse(args[0]) : 8000;
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"IpcServer: listening on 127.0.0.1:{port}");
NetworkStream player = null;

new Thread(() =>
{
    while (true)
    {
        using var client = listener.AcceptTcpClient();
        player = client.GetStream();
        Console.WriteLine("IpcServer: the player connected");
        try
        {
            var head = new byte[4];
            while (true)
            {
                player.ReadExactly(head);
                var body = new byte[BinaryPrimitives.ReadUInt32BigEndian(head)];
                player.ReadExactly(body);
                Console.WriteLine(Encoding.UTF8.GetString(body));
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException)
        {
            player = null;
            Console.WriteLine("IpcServer: the player disconnected");
        }
    }
}) { IsBackground = true }.Start();

string line;
while ((line = Console.ReadLine()) != null)
{
    var body = Encoding.UTF8.GetBytes(line);
    var packet = new byte[4 + body.Length];
    BinaryPrimitives.WriteUInt32BigEndian(packet, (uint)body.Length);
    body.CopyTo(packet, 4);
    try
    {
        (player ?? throw new IOException("no player is connected")).Write(packet);
    }
    catch (Exception e) when (e is IOException or ObjectDisposedException)
    {
        Console.WriteLine($"IpcServer: not sent: {e.Message}");
    }
}
