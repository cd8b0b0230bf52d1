/* Stand-in for Windows' user32 (not Windows): one window, the player's, of class "UnityWndClass",
   owned by this process, and the nine functions that src/ declares. Each call prints one line
   "user32: ..." with the window's new state. Built by gcc as libuser32.dll.so: see README.md. */
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

#define GWL_STYLE (-16)
#define GWL_EXSTYLE (-20)
#define WS_VISIBLE 0x10000000
#define WS_EX_TOPMOST 0x8
#define SWP_NOSIZE 0x1
#define SWP_NOMOVE 0x2
#define SWP_NOZORDER 0x4

static const intptr_t window = 0x30A2C;
static int32_t style = 0x14CF0000, exstyle = 0;
static intptr_t parent = 0;
static int x = 0, y = 0, width = 1280, height = 720;

static void report(const char *call)
{
    printf("user32: %s | window 0x%lx: %s, %s, style 0x%08x, parent 0x%lx, %dx%d at (%d,%d)\n", call, (long)window,
           style & WS_VISIBLE ? "shown" : "hidden", exstyle & WS_EX_TOPMOST ? "topmost" : "not topmost",
           (unsigned)style, (long)parent, width, height, x, y);
    fflush(stdout);
}

intptr_t FindWindow(const uint16_t *className, const uint16_t *windowName)
{
    const char *want = "UnityWndClass";
    int i = 0;
    while (className && want[i] && className[i] == (uint16_t)want[i]) i++;
    intptr_t found = className && !want[i] && !className[i] ? window : 0;
    char call[64];
    snprintf(call, sizeof call, "FindWindow -> 0x%lx", (long)found);
    report(call);
    return found;
}

uint32_t GetWindowThreadProcessId(intptr_t hWnd, uint32_t *processId)
{
    *processId = hWnd == window ? (uint32_t)getpid() : 0;
    report("GetWindowThreadProcessId");
    return hWnd == window;
}

int ShowWindow(intptr_t hWnd, int cmdShow)
{
    int wasVisible = (style & WS_VISIBLE) != 0;
    if (hWnd != window) return 0;
    style = cmdShow ? style | WS_VISIBLE : style & ~WS_VISIBLE;
    report(cmdShow ? "ShowWindow (show)" : "ShowWindow (hide)");
    return wasVisible;
}

int SetWindowPos(intptr_t hWnd, intptr_t insertAfter, int X, int Y, int cx, int cy, uint32_t flags)
{
    if (hWnd != window) return 0;
    if (!(flags & SWP_NOZORDER) && insertAfter == -1) exstyle |= WS_EX_TOPMOST;
    if (!(flags & SWP_NOZORDER) && insertAfter == -2) exstyle &= ~WS_EX_TOPMOST;
    if (!(flags & SWP_NOMOVE)) { x = X; y = Y; }
    if (!(flags & SWP_NOSIZE)) { width = cx; height = cy; }
    report("SetWindowPos");
    return 1;
}

int32_t GetWindowLong(intptr_t hWnd, int index)
{
    report("GetWindowLong");
    if (hWnd != window) return 0;
    return index == GWL_STYLE ? style : index == GWL_EXSTYLE ? exstyle : 0;
}

int32_t SetWindowLong(intptr_t hWnd, int index, int32_t newLong)
{
    int32_t *target = index == GWL_STYLE ? &style : index == GWL_EXSTYLE ? &exstyle : 0;
    if (hWnd != window || !target) return 0;
    int32_t old = *target;
    *target = newLong;
    report("SetWindowLong");
    return old;
}

intptr_t SetParent(intptr_t child, intptr_t newParent)
{
    if (child != window) return 0;
    intptr_t old = parent;
    parent = newParent;
    report("SetParent");
    return old;
}

int UpdateWindow(intptr_t hWnd)
{
    report("UpdateWindow");
    return hWnd == window;
}

intptr_t GetForegroundWindow(void)
{
    report("GetForegroundWindow");
    return window;
}
