/*
 * Stand-in for Windows' user32.dll under Mono on Linux/X11 (loaded as libuser32.so through dllmap).
 * Plain C, cdecl, BOOL = int. Covers only what the program imports:
 *  - SendMessage: WM_SETREDRAW only, returns 0.
 *  - FindWindow / PostMessage: find a Mono form by title and post it a window message as the
 *    _SWF_PostMessageAtom ClientMessage Mono's X11 driver turns into a WndProc call.
 *    Strings are char* (UTF-8); only 32 bits of wParam/lParam travel.
 *  - SystemParametersInfo (mouse, mouse speed, wheel lines), Set/GetDoubleClickTime, SwapMouseButton,
 *    GetSystemMetrics(SM_SWAPBUTTON): kept in process memory; the button swap is also applied to the
 *    X display through XSetPointerMapping when one is available.
 *  - Clipboard (Open/Empty/Set/Get/CloseClipboard): keeps a private copy of the CF_UNICODETEXT
 *    (UTF-16) text; the X CLIPBOARD selection is not served.
 *  - keybd_event: sends the key through XTest (common VK codes only); mouse_event: no-op.
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

static pthread_mutex_t mtx = PTHREAD_MUTEX_INITIALIZER;
static int mouse[3] = { 6, 10, 1 }, speed = 10, swapped;
static unsigned wheel = 3, dblclick = 500;
static uint16_t *clip;

/* A Display per call. X errors on it (e.g. a window that went away) are ignored; errors on other
 * connections still go to the handler that was there before. */
static __thread Display *mine;
static XErrorHandler olderr;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static int quiet(Display *d, XErrorEvent *e) { return d == mine ? 0 : olderr(d, e); }
static void hook(void) { olderr = XSetErrorHandler(quiet); }

static Display *xopen(void)
{
    pthread_once(&once, hook);
    return mine = XOpenDisplay(NULL);
}

static void xclose(Display *d)
{
    XSync(d, False);
    XCloseDisplay(d);
    mine = NULL;
}

int SendMessage(void *hwnd, int msg, int wParam, int lParam)
{
    (void)hwnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}

static Window find(Display *d, Window w, const char *name)
{
    Window root, parent, *kids = NULL, r = 0;
    unsigned n = 0, i;
    char *title = NULL;

    if (XFetchName(d, w, &title) && title) {
        if (strcmp(title, name) == 0)
            r = w;
        XFree(title);
    }
    if (!XQueryTree(d, w, &root, &parent, &kids, &n))
        return 0;
    if (r) /* the named window is Mono's outer window; its first child is the form's Handle */
        r = n ? kids[0] : r;
    for (i = 0; !r && i < n; i++)
        r = find(d, kids[i], name);
    if (kids)
        XFree(kids);
    return r;
}

void *FindWindow(const char *className, const char *windowName)
{
    Display *d;
    Window w;

    (void)className;
    if (!windowName || !(d = xopen()))
        return NULL;
    w = find(d, DefaultRootWindow(d), windowName);
    xclose(d);
    return (void *)(uintptr_t)w;
}

int PostMessage(void *hwnd, unsigned msg, intptr_t wParam, intptr_t lParam)
{
    Display *d = xopen();
    XEvent ev;
    Status s;

    if (!d)
        return 0;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = (Window)(uintptr_t)hwnd;
    ev.xclient.message_type = XInternAtom(d, "_SWF_PostMessageAtom", False);
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)(uintptr_t)hwnd;
    ev.xclient.data.l[1] = msg;
    ev.xclient.data.l[2] = wParam;
    ev.xclient.data.l[3] = lParam;
    s = XSendEvent(d, (Window)(uintptr_t)hwnd, False, 0, &ev);
    xclose(d);
    return s != 0;
}

int SystemParametersInfo(unsigned action, unsigned uiParam, void *pvParam, unsigned fWinIni)
{
    int ret = 1;

    (void)fWinIni;
    pthread_mutex_lock(&mtx);
    switch (action) {
    case 0x03: memcpy(pvParam, mouse, sizeof mouse); break;          /* SPI_GETMOUSE */
    case 0x04: memcpy(mouse, pvParam, sizeof mouse); break;          /* SPI_SETMOUSE */
    case 0x70: *(int *)pvParam = speed; break;                       /* SPI_GETMOUSESPEED */
    case 0x71: speed = (int)(intptr_t)pvParam; break;                /* SPI_SETMOUSESPEED */
    case 0x68: *(unsigned *)pvParam = wheel; break;                  /* SPI_GETWHEELSCROLLLINES */
    case 0x69: wheel = uiParam; break;                               /* SPI_SETWHEELSCROLLLINES */
    default: ret = 0;
    }
    pthread_mutex_unlock(&mtx);
    return ret;
}

int SetDoubleClickTime(unsigned ms)
{
    dblclick = ms ? ms : 500;
    return 1;
}

unsigned GetDoubleClickTime(void)
{
    return dblclick;
}

int SwapMouseButton(int swap)
{
    int old;
    Display *d;
    unsigned char map[256];
    int n;

    pthread_mutex_lock(&mtx);
    old = swapped;
    swapped = swap != 0;
    pthread_mutex_unlock(&mtx);
    if ((d = xopen())) {
        n = XGetPointerMapping(d, map, sizeof map);
        if (n >= 3) {
            map[0] = swap ? 3 : 1;
            map[2] = swap ? 1 : 3;
            XSetPointerMapping(d, map, n);
        }
        xclose(d);
    }
    return old;
}

int GetSystemMetrics(int index)
{
    return index == 23 ? swapped : 0; /* SM_SWAPBUTTON */
}

int OpenClipboard(void *owner)
{
    (void)owner;
    return 1;
}

int EmptyClipboard(void)
{
    pthread_mutex_lock(&mtx);
    free(clip);
    clip = NULL;
    pthread_mutex_unlock(&mtx);
    return 1;
}

void *SetClipboardData(unsigned format, void *hMem)
{
    const uint16_t *s = hMem;
    size_t n = 0;

    if (format != 13 || !s) /* CF_UNICODETEXT only */
        return NULL;
    while (s[n])
        n++;
    pthread_mutex_lock(&mtx);
    free(clip);
    clip = malloc((n + 1) * 2);
    if (clip)
        memcpy(clip, s, (n + 1) * 2);
    pthread_mutex_unlock(&mtx);
    return clip ? hMem : NULL;
}

void *GetClipboardData(unsigned format)
{
    return format == 13 ? clip : NULL;
}

int CloseClipboard(void)
{
    return 1;
}

static KeySym vk2keysym(unsigned vk)
{
    if (vk >= 0x41 && vk <= 0x5A)
        return XK_a + (vk - 0x41);
    if (vk >= 0x30 && vk <= 0x39)
        return XK_0 + (vk - 0x30);
    switch (vk) {
    case 0x10: case 0xA0: return XK_Shift_L;
    case 0xA1: return XK_Shift_R;
    case 0x11: case 0xA2: return XK_Control_L;
    case 0xA3: return XK_Control_R;
    case 0x12: case 0xA4: return XK_Alt_L;
    case 0xA5: return XK_Alt_R;
    case 0x0D: return XK_Return;
    case 0x09: return XK_Tab;
    case 0x20: return XK_space;
    case 0x08: return XK_BackSpace;
    case 0x1B: return XK_Escape;
    }
    return NoSymbol;
}

void keybd_event(unsigned char vk, unsigned char scan, int flags, int extra)
{
    KeySym ks = vk2keysym(vk);
    Display *d;
    KeyCode kc;

    (void)scan; (void)extra;
    if (ks == NoSymbol || !(d = xopen()))
        return;
    if ((kc = XKeysymToKeycode(d, ks)))
        XTestFakeKeyEvent(d, kc, !(flags & 2), CurrentTime); /* 2 = KEYEVENTF_KEYUP */
    xclose(d);
}

void mouse_event(int flags, int dx, int dy, int buttons, int extra)
{
    (void)flags; (void)dx; (void)dy; (void)buttons; (void)extra;
}
