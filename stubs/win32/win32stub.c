/*
 * Stand-in for the Windows API functions SimpleMousePendantLoader calls (user32, gdi32, shcore,
 * winmm), used only when the program runs under Mono on Linux; on Windows the real DLLs are used.
 * The dllmap entries in src/App.config point the four DLL names at this library.
 *
 * It does the plain thing and no more: the pointer position comes from the X server, cursor
 * metrics are 32 px at 96 dpi, and calls that would change the system only print one line with
 * their arguments on stderr and report success. Hotkeys are grabbed on the X root window, and a
 * press posts WM_HOTKEY to the window that registered it.
 *
 * Strings from Mono's Unicode marshalling are UTF-16 (wchar_t here is 4 bytes, so uint16_t is
 * used); Ansi strings arrive as UTF-8.
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/shape.h>
#include <errno.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int32_t BOOL;
typedef uint32_t UINT;
typedef struct { int32_t x, y; } POINT;
typedef struct { uint32_t cbSize, flags; void *hCursor; POINT ptScreenPos; } CURSORINFO;
typedef struct { BOOL fIcon; int32_t xHotspot, yHotspot; void *hbmMask, *hbmColor; } ICONINFO;

#define ALIAS(name, target) __typeof__(target) name __attribute__((alias(#target)));

#define SM_CXCURSOR 13
#define SM_CYCURSOR 14
#define CURSOR_SHOWING 1
#define ERROR_FILE_NOT_FOUND 2
#define WM_HOTKEY 0x0312
#define MOD_ALT 0x1
#define MOD_CONTROL 0x2
#define MOD_SHIFT 0x4
#define MOD_WIN 0x8
#define MAX_HOTKEYS 64

/* The one cursor handle GetCursorInfo reports, and the handles handed out for loaded things. */
#define CURSOR_HANDLE ((void *)0x10001)
#define MONITOR_HANDLE ((void *)0x10002)
#define LOADED_CURSOR_HANDLE ((void *)0x10003)
#define FONT_HANDLE ((void *)0x10004)

static Display *display;
static pthread_mutex_t display_lock = PTHREAD_MUTEX_INITIALIZER;

/* Returns a malloc'd UTF-8 copy of a UTF-16 string (NULL stays NULL). */
static char *utf8(const uint16_t *s)
{
    size_t n = 0, o = 0;
    if (!s)
        return NULL;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            out[o++] = (char)c;
        } else if (c < 0x800) {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xF0 | (c >> 18));
            out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
    return out;
}

/* Reads the pointer from the default root window; the display is opened on first use and kept. */
static BOOL query_pointer(POINT *pt)
{
    BOOL ok = 0;
    Window root, child;
    int x = 0, y = 0, wx, wy;
    unsigned int mask;
    pthread_mutex_lock(&display_lock);
    if (!display)
        display = XOpenDisplay(NULL);
    if (display)
        ok = XQueryPointer(display, DefaultRootWindow(display), &root, &child, &x, &y, &wx, &wy, &mask) ? 1 : 0;
    pthread_mutex_unlock(&display_lock);
    pt->x = x;
    pt->y = y;
    return ok;
}

/* user32 */

BOOL GetCursorPos(POINT *lpPoint)
{
    return query_pointer(lpPoint);
}

BOOL GetCursorInfo(CURSORINFO *pci)
{
    pci->flags = CURSOR_SHOWING;
    pci->hCursor = CURSOR_HANDLE;
    return query_pointer(&pci->ptScreenPos);
}

int GetSystemMetricsForDpi(int nIndex, UINT dpi)
{
    return nIndex == SM_CXCURSOR || nIndex == SM_CYCURSOR ? (int)(32 * dpi / 96) : 0;
}

int GetSystemMetrics(int nIndex)
{
    return GetSystemMetricsForDpi(nIndex, 96);
}

void *MonitorFromPoint(POINT pt, uint32_t dwFlags)
{
    return MONITOR_HANDLE;
}

/* No Windows windows exist here, so callers take their "no window" path. */
void *WindowFromPoint(POINT pt)
{
    return NULL;
}

/* Writes an empty name; two zero bytes fit both an Ansi and a UTF-16 buffer of one character. */
int GetClassName(void *hWnd, char *lpClassName, int nMaxCount)
{
    if (lpClassName && nMaxCount > 0)
        memset(lpClassName, 0, 2);
    return 0;
}
ALIAS(GetClassNameA, GetClassName)
ALIAS(GetClassNameW, GetClassName)

/* Cursor bitmaps cannot be read here; callers fall back to their default hotspot and size. */
BOOL GetIconInfo(void *hIcon, ICONINFO *piconinfo)
{
    memset(piconinfo, 0, sizeof(*piconinfo));
    return 0;
}

/* Callers fall back to the stock cursor when no image loads. */
void *LoadImage(void *hinst, const void *lpszName, UINT uType, int cx, int cy, UINT fuLoad)
{
    return NULL;
}
ALIAS(LoadImageA, LoadImage)
ALIAS(LoadImageW, LoadImage)

BOOL SetProcessDPIAware(void)
{
    return 1;
}

void *LoadCursorFromFileW(const uint16_t *lpFileName)
{
    char *path = utf8(lpFileName);
    void *handle = path && access(path, R_OK) == 0 ? LOADED_CURSOR_HANDLE : NULL;
    fprintf(stderr, "win32stub: LoadCursorFromFileW(\"%s\") -> %p\n", path ? path : "(null)", handle);
    free(path);
    /* Mono reads errno as the last Win32 error; ENOENT and ERROR_FILE_NOT_FOUND are both 2. */
    errno = handle ? 0 : ERROR_FILE_NOT_FOUND;
    return handle;
}

BOOL SetSystemCursor(void *hcur, UINT id)
{
    fprintf(stderr, "win32stub: SetSystemCursor(%p, %u) -> TRUE\n", hcur, id);
    return 1;
}

BOOL DestroyCursor(void *hCursor)
{
    fprintf(stderr, "win32stub: DestroyCursor(%p) -> TRUE\n", hCursor);
    return 1;
}

BOOL SystemParametersInfo(UINT uiAction, UINT uiParam, void *pvParam, UINT fWinIni)
{
    fprintf(stderr, "win32stub: SystemParametersInfo(0x%X, %u, %p, 0x%X) -> TRUE\n", uiAction, uiParam, pvParam, fWinIni);
    return 1;
}
ALIAS(SystemParametersInfoA, SystemParametersInfo)
ALIAS(SystemParametersInfoW, SystemParametersInfo)

intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    fprintf(stderr, "win32stub: SendMessage(%p, 0x%X, %ld, %ld) -> 0\n", hWnd, msg, (long)wParam, (long)lParam);
    return 0;
}

int GetWindowLong(void *hWnd, int nIndex)
{
    return 0;
}

/* WS_EX_TRANSPARENT in the extended style (index -20) makes a window click-through: its top-level
   X window gets an empty input shape, so clicks reach what lies below it. */
int SetWindowLong(void *hWnd, int nIndex, int dwNewLong)
{
    if (nIndex == -20 && (dwNewLong & 0x20))
    {
        Display *d = XOpenDisplay(NULL);
        if (d)
        {
            Window w = (Window)(uintptr_t)hWnd, root, parent, *children;
            unsigned int count;
            while (XQueryTree(d, w, &root, &parent, &children, &count))
            {
                if (children)
                    XFree(children);
                if (parent == root)
                    break;
                w = parent;
            }
            XShapeCombineRectangles(d, w, ShapeInput, 0, 0, NULL, 0, ShapeSet, Unsorted);
            XCloseDisplay(d);
        }
    }
    fprintf(stderr, "win32stub: SetWindowLong(%p, %d, 0x%X) -> 0\n", hWnd, nIndex, dwNewLong);
    return 0;
}

/* Hotkeys are grabbed through a connection of their own, which one thread reads; the lock guards
   the connection and the table. Caps Lock and Num Lock (Mod2) are grabbed too, so neither stops
   a hotkey. A press posts WM_HOTKEY as Mono's X11 driver reads a posted message: a ClientMessage
   of type _SWF_PostMessageAtom carrying hwnd, message, wParam and lParam. */
typedef struct { void *hwnd; int id; KeyCode keycode; unsigned int mods; long lparam; } HOTKEY;
static HOTKEY hotkeys[MAX_HOTKEYS];
static int hotkey_count;
static Display *hotkey_display;
static Atom post_message_atom;
static pthread_mutex_t hotkey_lock = PTHREAD_MUTEX_INITIALIZER;
static const unsigned int lock_masks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };
static int grab_failed;

static int note_grab_error(Display *d, XErrorEvent *e)
{
    grab_failed = 1;
    return 0;
}

static void *hotkey_thread(void *unused)
{
    struct pollfd fd = { ConnectionNumber(hotkey_display), POLLIN, 0 };
    for (;;) {
        pthread_mutex_lock(&hotkey_lock);
        while (XPending(hotkey_display)) {
            XEvent event;
            XNextEvent(hotkey_display, &event);
            for (int i = 0; event.type == KeyPress && i < hotkey_count; i++) {
                if (hotkeys[i].keycode != event.xkey.keycode || hotkeys[i].mods != (event.xkey.state & ~(LockMask | Mod2Mask)))
                    continue;
                XEvent message;
                memset(&message, 0, sizeof(message));
                message.xclient.type = ClientMessage;
                message.xclient.window = (Window)(uintptr_t)hotkeys[i].hwnd;
                message.xclient.message_type = post_message_atom;
                message.xclient.format = 32;
                message.xclient.data.l[0] = (long)(uintptr_t)hotkeys[i].hwnd;
                message.xclient.data.l[1] = WM_HOTKEY;
                message.xclient.data.l[2] = hotkeys[i].id;
                message.xclient.data.l[3] = hotkeys[i].lparam;
                XSendEvent(hotkey_display, message.xclient.window, False, 0, &message);
                XFlush(hotkey_display);
            }
        }
        pthread_mutex_unlock(&hotkey_lock);
        /* The timeout also picks up events that XSync in RegisterHotKey queued. */
        poll(&fd, 1, 100);
    }
    return NULL;
}

/* Letters and digits, whose virtual-key codes are their upper-case ASCII codes. A combination
   already registered, here or by another X client, fails as on Windows. */
BOOL RegisterHotKey(void *hWnd, int id, UINT fsModifiers, UINT vk)
{
    BOOL ok = 0;
    pthread_mutex_lock(&hotkey_lock);
    if (!hotkey_display && (hotkey_display = XOpenDisplay(NULL)) != NULL) {
        pthread_t thread;
        post_message_atom = XInternAtom(hotkey_display, "_SWF_PostMessageAtom", False);
        pthread_create(&thread, NULL, hotkey_thread, NULL);
        pthread_detach(thread);
    }
    KeySym sym = vk >= 'A' && vk <= 'Z' ? XK_a + (vk - 'A') : (vk >= '0' && vk <= '9' ? XK_0 + (vk - '0') : NoSymbol);
    KeyCode keycode = hotkey_display && sym != NoSymbol ? XKeysymToKeycode(hotkey_display, sym) : 0;
    unsigned int mods = (fsModifiers & MOD_ALT ? Mod1Mask : 0) | (fsModifiers & MOD_CONTROL ? ControlMask : 0)
        | (fsModifiers & MOD_SHIFT ? ShiftMask : 0) | (fsModifiers & MOD_WIN ? Mod4Mask : 0);
    ok = keycode != 0 && hotkey_count < MAX_HOTKEYS;
    for (int i = 0; ok && i < hotkey_count; i++)
        ok = hotkeys[i].keycode != keycode || hotkeys[i].mods != mods;
    if (ok) {
        Window root = DefaultRootWindow(hotkey_display);
        XErrorHandler previous = XSetErrorHandler(note_grab_error);
        grab_failed = 0;
        for (int i = 0; i < 4; i++)
            XGrabKey(hotkey_display, keycode, mods | lock_masks[i], root, False, GrabModeAsync, GrabModeAsync);
        XSync(hotkey_display, False);
        for (int i = 0; grab_failed && i < 4; i++)
            XUngrabKey(hotkey_display, keycode, mods | lock_masks[i], root);
        XSync(hotkey_display, False);
        XSetErrorHandler(previous);
        ok = !grab_failed;
    }
    if (ok)
        hotkeys[hotkey_count++] = (HOTKEY){ hWnd, id, keycode, mods, (long)((fsModifiers & 0xFFFF) | (vk << 16)) };
    pthread_mutex_unlock(&hotkey_lock);
    fprintf(stderr, "win32stub: RegisterHotKey(%p, %d, 0x%X, 0x%X) -> %s\n", hWnd, id, fsModifiers, vk, ok ? "TRUE" : "FALSE");
    return ok;
}

BOOL UnregisterHotKey(void *hWnd, int id)
{
    BOOL ok = 0;
    pthread_mutex_lock(&hotkey_lock);
    for (int i = 0; !ok && i < hotkey_count; i++) {
        if (hotkeys[i].hwnd != hWnd || hotkeys[i].id != id)
            continue;
        for (int j = 0; j < 4; j++)
            XUngrabKey(hotkey_display, hotkeys[i].keycode, hotkeys[i].mods | lock_masks[j], DefaultRootWindow(hotkey_display));
        XFlush(hotkey_display);
        hotkeys[i] = hotkeys[--hotkey_count];
        ok = 1;
    }
    pthread_mutex_unlock(&hotkey_lock);
    fprintf(stderr, "win32stub: UnregisterHotKey(%p, %d) -> %s\n", hWnd, id, ok ? "TRUE" : "FALSE");
    return ok;
}

/* shcore */

int GetDpiForMonitor(void *hmonitor, int dpiType, UINT *dpiX, UINT *dpiY)
{
    *dpiX = 96;
    *dpiY = 96;
    return 0;
}

int GetScaleFactorForMonitor(void *hMon, int *pScale)
{
    *pScale = 100;
    return 0;
}

/* gdi32 */

int GetObject(void *hgdiobj, int cbBuffer, void *lpvObject)
{
    if (lpvObject && cbBuffer > 0)
        memset(lpvObject, 0, (size_t)cbBuffer);
    return 0;
}
ALIAS(GetObjectA, GetObject)
ALIAS(GetObjectW, GetObject)

BOOL DeleteObject(void *hObject)
{
    return 1;
}

void *AddFontMemResourceEx(void *pbFont, uint32_t cbFont, void *pdv, uint32_t *pcFonts)
{
    fprintf(stderr, "win32stub: AddFontMemResourceEx(%p, %u bytes) -> %p\n", pbFont, cbFont, FONT_HANDLE);
    *pcFonts = 1;
    return FONT_HANDLE;
}

int AddFontResourceEx(const char *lpszFilename, uint32_t fl, void *pdv)
{
    fprintf(stderr, "win32stub: AddFontResourceEx(\"%s\", 0x%X) -> 1\n", lpszFilename ? lpszFilename : "(null)", fl);
    return 1;
}
ALIAS(AddFontResourceExA, AddFontResourceEx)

int AddFontResourceExW(const uint16_t *lpszFilename, uint32_t fl, void *pdv)
{
    char *name = utf8(lpszFilename);
    int result = AddFontResourceEx(name, fl, pdv);
    free(name);
    return result;
}

/* winmm */

UINT timeBeginPeriod(UINT uPeriod)
{
    fprintf(stderr, "win32stub: timeBeginPeriod(%u) -> 0\n", uPeriod);
    return 0;
}

UINT timeEndPeriod(UINT uPeriod)
{
    fprintf(stderr, "win32stub: timeEndPeriod(%u) -> 0\n", uPeriod);
    return 0;
}
