// The host's part: builds the scene, then runs the player loop in real time, about 60 frames a
// second, applying one standard input line at the start of a frame; the end of input quits.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

Room.Build();
var lines = new ConcurrentQueue<string>();
new Thread(() =>
{
    string line;
    while ((line = System.Console.ReadLine()) != null) lines.Enqueue(line);
    lines.Enqueue("quit");
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
double last = 0;
while (!lines.TryDequeue(out string line) || Room.Apply(line))
{
    double now = clock.Elapsed.TotalSeconds;
    Player.Frame((float)(now - last));
    last = now;
    Thread.Sleep(16);
}
