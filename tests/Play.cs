using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The example's scene for one test: steps its player loop and reads what it logged.
public sealed class Play : IDisposable
{
    /// <summary>
    /// Kept statically, so Dispose restores the real console however many scenes ran.
    /// </summary>
    static readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();

    public Play()
    {
        // Redirected before building, so start-up logging is captured too.
        Console.SetOut(log);
        Room.Build();
        Frames(2);
    }

    /// <summary>
    /// Console.Out is the synchronized writer around log. Holding its lock keeps receive-thread
    /// writes from interleaving with this read.
    /// </summary>
    public string Log { get { lock (Console.Out) return log.ToString(); } }

    /// <summary>
    /// Escaped, so brackets, parentheses and emoji in the log text match literally.
    /// </summary>
    public int Count(string text) => Regex.Matches(Log, Regex.Escape(text)).Count;

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    public void Frames(int count, float deltaTime = 1 / 60f)
    {
        for (int i = 0; i < count; i++) Player.Frame(deltaTime);
    }

    // Each line applied at the start of a frame, as the example does.
    public void Input(params string[] lines)
    {
        foreach (var line in lines)
        {
            Room.Apply(line);
            Frames(1);
        }
    }

    // Runs frames in real time until done, for what another thread or process does.
    public bool Until(Func<bool> done)
    {
        // Gives up after 5 seconds, sleeping 5 ms between frames. Tests assert on the false
        // result.
        for (var end = DateTime.Now.AddSeconds(5); DateTime.Now < end; Thread.Sleep(5))
        {
            Frames(1);
            if (done()) return true;
        }
        return false;
    }

    public void Dispose()
    {
        // Quit runs while output is still captured, so its logs and window changes stay
        // observable.
        Player.Quit();
        Console.SetOut(console);
    }
}

// The user32 stand-in's window, read and changed as the algorithm app would through Windows.
public static class User32
{
    public const int GwlStyle = -16, GwlExStyle = -20;
    [DllImport("user32.dll")] public static extern nint GetForegroundWindow();
    [DllImport("user32.dll")] public static extern int GetWindowLong(nint hWnd, int nIndex);
    [DllImport("user32.dll")] public static extern int SetWindowLong(nint hWnd, int nIndex, int dwNewLong);
    [DllImport("user32.dll")] public static extern nint SetParent(nint hWndChild, nint hWndNewParent);
    [DllImport("user32.dll")] public static extern bool ShowWindow(nint hWnd, int nCmdShow);
    /// <summary>
    /// 0x8 is the WS_EX_TOPMOST extended-style bit.
    /// </summary>
    public static bool Topmost => (GetWindowLong(GetForegroundWindow(), GwlExStyle) & 0x8) != 0;
}
