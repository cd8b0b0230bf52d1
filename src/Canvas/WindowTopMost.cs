/*
 * Keeps the application window above other windows through the Win32 SetWindowPos call. This can
 * happen at start, when F1 toggles it, and continuously when lockTopMost is set. _isNowTopMost
 * records the last requested state, and the window is un-pinned on quit if that state is on.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class WindowTopMost : MonoBehaviour
{
    [Header("是否启动时自动置顶")]
    public bool isTopMostOnStart = true;
    [Header("是否锁定置顶（无法手动取消）")]
    public bool lockTopMost = false;

    // Windows API ------------------------------------------------------
    [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll")]
    static extern bool SetWindowPos(
        IntPtr hWnd,
        IntPtr hWndInsertAfter,
        int X, int Y, int cx, int cy,
        uint uFlags
    );

    /// <summary>
    /// These are the Win32 special insert-after handles for the topmost and non-topmost window
    /// layers.
    /// </summary>
    static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
    static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
    /// <summary>
    /// With these flags the position and size arguments are ignored, so the zeros change only the
    /// z-order.
    /// </summary>
    const uint SWP_NOMOVE = 0x0002;
    const uint SWP_NOSIZE = 0x0001;
    // macOS API --------------------------------------------------------
    [DllImport("libdl.dylib")] static extern IntPtr dlopen(string path, int mode);
    [DllImport("libdl.dylib")] static extern IntPtr dlsym(IntPtr handle, string symbol);
    static IntPtr _cocoaLib = IntPtr.Zero;
    // ------------------------------------------------------------------
    private bool _isNowTopMost = false;
    // 启动时自动置顶
    void Start()
    {
        if (isTopMostOnStart) SetWindowTopMost(true);
    }

    // 可选：快捷键置顶
    void Update()
    {
        // 强制锁定模式下强制维持置顶
        if (lockTopMost && !_isNowTopMost) SetWindowTopMost(true);

        // F1 快捷键手动切换（强制模式下会自动恢复）
        if (Input.GetKeyDown(KeyCode.F1))
        {
            // When lockTopMost is on, turning it off with F1 is undone on the next frame by the
            // lock check above.
            SetWindowTopMost(!_isNowTopMost);
            Debug.Log(_isNowTopMost ? "窗口已置顶" : "窗口已取消置顶");
        }
    }

    public void SetWindowTopMost(bool topMost)
    {
        // This records the request, not the outcome; the return value of SetWindowPos is not
        // checked.
        _isNowTopMost = topMost;
  
            // Acts on whichever window is in the foreground at the moment of the call.
            SetWindowPos(
                GetForegroundWindow(),
                topMost ? HWND_TOPMOST : HWND_NOTOPMOST,
                0, 0, 0, 0,
                SWP_NOMOVE | SWP_NOSIZE
            );
  
    }

    // 窗口关闭前自动恢复
    private void OnApplicationQuit()
    {
        if (_isNowTopMost) SetWindowTopMost(false);
    }
}
