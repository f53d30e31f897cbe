/*
 * Stand-in for the native KBHook.dll (a Windows low-level keyboard/mouse hook DLL) under Mono on
 * Linux/X11, loaded as libKBHook.so through dllmap. Plain C, cdecl, BOOL = int.
 *  - installhook / installmousehook remember the window to post to and start (once) a thread that
 *    watches every key and button event on the X display ($DISPLAY) with the RECORD extension.
 *  - Each captured event is posted to that window as the _SWF_PostMessageAtom ClientMessage Mono's
 *    X11 driver turns into a WndProc call, as GARREVEX.DLL.KBHook's callers read it:
 *      keys  -> 0x040A, wParam = Windows VK code, lParam 0 down / 0x80 up (0x01 / 0x81 extended keys);
 *      mouse -> 0x1401, wParam 0x201/0x202 left, 0x204/0x205 right, 0x207/0x208 middle,
 *               0x20A wheel (lParam +120 up / -120 down), 0x20B/0x20C X buttons (lParam 1 back, 2 forward).
 *  - enablehook / enablemousehook gate the posting; removehook / removemousehook forget the window
 *    (the capture thread stays, idle).
 *  - GetVKName: English key names; VKToFWCode / FWCodeToVK: Windows VK <-> firmware macro key code
 *    (USB HID usage IDs for keys, 0x70-0x77 for the modifiers; up = down + 0x80).
 */
#include <X11/Xlib.h>
#include <X11/XKBlib.h>
#include <X11/keysym.h>
#include <X11/extensions/record.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define WM_KEYSTROKE   0x040A
#define WM_MOUSESTROKE 0x1401

/* Keys that are not computed: VK code, firmware code (0 = none), name. */
static const struct { uint8_t vk, fw; const char *name; } keys[] = {
    { 0x0D, 0x28, "Enter" },      { 0x1B, 0x29, "Esc" },          { 0x08, 0x2A, "Backspace" },
    { 0x09, 0x2B, "Tab" },        { 0x20, 0x2C, "Space" },        { 0xBD, 0x2D, "-" },
    { 0xBB, 0x2E, "=" },          { 0xDB, 0x2F, "[" },            { 0xDD, 0x30, "]" },
    { 0xDC, 0x31, "\\" },         { 0xBA, 0x33, ";" },            { 0xDE, 0x34, "'" },
    { 0xC0, 0x35, "`" },          { 0xBC, 0x36, "," },            { 0xBE, 0x37, "." },
    { 0xBF, 0x38, "/" },          { 0x14, 0x39, "Caps Lock" },    { 0x2C, 0x46, "Print Screen" },
    { 0x91, 0x47, "Scroll Lock" },{ 0x13, 0x48, "Pause" },        { 0x2D, 0x49, "Insert" },
    { 0x24, 0x4A, "Home" },       { 0x21, 0x4B, "Page Up" },      { 0x2E, 0x4C, "Delete" },
    { 0x23, 0x4D, "End" },        { 0x22, 0x4E, "Page Down" },    { 0x27, 0x4F, "Right" },
    { 0x25, 0x50, "Left" },       { 0x28, 0x51, "Down" },         { 0x26, 0x52, "Up" },
    { 0x90, 0x53, "Num Lock" },   { 0x6F, 0x54, "Num /" },        { 0x6A, 0x55, "Num *" },
    { 0x6D, 0x56, "Num -" },      { 0x6B, 0x57, "Num +" },        { 0x6E, 0x63, "Num ." },
    { 0xE2, 0x64, "\\" },         { 0x5D, 0x65, "Application" },
    { 0xA2, 0x70, "Left Ctrl" },  { 0xA0, 0x71, "Left Shift" },   { 0xA4, 0x72, "Left Alt" },
    { 0x5B, 0x73, "Left Win" },   { 0xA3, 0x74, "Right Ctrl" },   { 0xA1, 0x75, "Right Shift" },
    { 0xA5, 0x76, "Right Alt" },  { 0x5C, 0x77, "Right Win" },
    { 0x11, 0x70, "Ctrl" },       { 0x10, 0x71, "Shift" },        { 0x12, 0x72, "Alt" },
};
#define NKEYS (int)(sizeof keys / sizeof keys[0])

/* X keysyms (unshifted, group 1) that are not letters, digits or F keys: VK code, extended flag. */
static const struct { KeySym ks; uint8_t vk, ext; } syms[] = {
    { XK_Return, 0x0D, 0 }, { XK_KP_Enter, 0x0D, 1 }, { XK_Escape, 0x1B, 0 }, { XK_BackSpace, 0x08, 0 },
    { XK_Tab, 0x09, 0 }, { XK_ISO_Left_Tab, 0x09, 0 }, { XK_space, 0x20, 0 }, { XK_minus, 0xBD, 0 },
    { XK_equal, 0xBB, 0 }, { XK_bracketleft, 0xDB, 0 }, { XK_bracketright, 0xDD, 0 },
    { XK_backslash, 0xDC, 0 }, { XK_semicolon, 0xBA, 0 }, { XK_apostrophe, 0xDE, 0 },
    { XK_grave, 0xC0, 0 }, { XK_comma, 0xBC, 0 }, { XK_period, 0xBE, 0 }, { XK_slash, 0xBF, 0 },
    { XK_less, 0xE2, 0 }, { XK_Caps_Lock, 0x14, 0 }, { XK_Print, 0x2C, 1 }, { XK_Scroll_Lock, 0x91, 0 },
    { XK_Pause, 0x13, 0 }, { XK_Insert, 0x2D, 1 }, { XK_Home, 0x24, 1 }, { XK_Prior, 0x21, 1 },
    { XK_Delete, 0x2E, 1 }, { XK_End, 0x23, 1 }, { XK_Next, 0x22, 1 }, { XK_Right, 0x27, 1 },
    { XK_Left, 0x25, 1 }, { XK_Down, 0x28, 1 }, { XK_Up, 0x26, 1 }, { XK_Num_Lock, 0x90, 1 },
    { XK_KP_Divide, 0x6F, 1 }, { XK_KP_Multiply, 0x6A, 0 }, { XK_KP_Subtract, 0x6D, 0 },
    { XK_KP_Add, 0x6B, 0 }, { XK_KP_Decimal, 0x6E, 0 }, { XK_KP_Delete, 0x6E, 0 },
    { XK_KP_Insert, 0x60, 0 }, { XK_KP_End, 0x61, 0 }, { XK_KP_Down, 0x62, 0 }, { XK_KP_Next, 0x63, 0 },
    { XK_KP_Left, 0x64, 0 }, { XK_KP_Begin, 0x65, 0 }, { XK_KP_Right, 0x66, 0 }, { XK_KP_Home, 0x67, 0 },
    { XK_KP_Up, 0x68, 0 }, { XK_KP_Prior, 0x69, 0 }, { XK_Menu, 0x5D, 1 },
    { XK_Shift_L, 0xA0, 0 }, { XK_Shift_R, 0xA1, 0 }, { XK_Control_L, 0xA2, 0 }, { XK_Control_R, 0xA3, 1 },
    { XK_Alt_L, 0xA4, 0 }, { XK_Meta_L, 0xA4, 0 }, { XK_Alt_R, 0xA5, 1 }, { XK_ISO_Level3_Shift, 0xA5, 1 },
    { XK_Super_L, 0x5B, 1 }, { XK_Super_R, 0x5C, 1 },
};
#define NSYMS (int)(sizeof syms / sizeof syms[0])

static volatile Window kbWnd, msWnd;        /* 0 = not installed */
static volatile int kbOn, msOn;             /* enable flags */
static volatile int started, ready;         /* capture thread: started once; ready 1 = running, -1 = failed */
static Display *ctrl;                       /* used only by the capture thread after setup */
static Atom postAtom;
static int (*oldHandler)(Display *, XErrorEvent *);

/* A recorder window that is gone gives BadWindow on our connection: ignore it, pass others on. */
static int onError(Display *d, XErrorEvent *e) {
    return d == ctrl ? 0 : oldHandler(d, e);
}

static void post(Window w, long msg, long wParam, long lParam) {
    XEvent ev;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = w;
    ev.xclient.message_type = postAtom;
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)w;
    ev.xclient.data.l[1] = msg;
    ev.xclient.data.l[2] = wParam;
    ev.xclient.data.l[3] = lParam;
    XSendEvent(ctrl, w, False, 0, &ev);
    XFlush(ctrl);
}

/* X keycode -> Windows VK code (0 = unknown); *ext set for extended keys. */
static int keycodeToVK(int keycode, int *ext) {
    KeySym ks = XkbKeycodeToKeysym(ctrl, (KeyCode)keycode, 0, 0);
    int i;
    *ext = 0;
    if (ks >= XK_a && ks <= XK_z) return 0x41 + (int)(ks - XK_a);
    if (ks >= XK_A && ks <= XK_Z) return 0x41 + (int)(ks - XK_A);
    if (ks >= XK_0 && ks <= XK_9) return 0x30 + (int)(ks - XK_0);
    if (ks >= XK_KP_0 && ks <= XK_KP_9) return 0x60 + (int)(ks - XK_KP_0);
    if (ks >= XK_F1 && ks <= XK_F24) return 0x70 + (int)(ks - XK_F1);
    for (i = 0; i < NSYMS; i++)
        if (syms[i].ks == ks) { *ext = syms[i].ext; return syms[i].vk; }
    return 0;
}

static void onRecord(XPointer priv, XRecordInterceptData *d) {
    (void)priv;
    if (d->category == XRecordStartOfData) ready = 1;
    if (d->category == XRecordFromServer && d->data_len > 0) {
        int type = d->data[0] & 0x7F, detail = d->data[1];
        Window kw = kbWnd, mw = msWnd;
        if ((type == KeyPress || type == KeyRelease) && kw && kbOn) {
            int ext, vk = keycodeToVK(detail, &ext);
            if (vk) post(kw, WM_KEYSTROKE, vk, (type == KeyRelease ? 0x80 : 0) | ext);
        } else if ((type == ButtonPress || type == ButtonRelease) && mw && msOn) {
            int up = type == ButtonRelease;
            switch (detail) {
            case 1: post(mw, WM_MOUSESTROKE, up ? 0x202 : 0x201, 0); break;
            case 2: post(mw, WM_MOUSESTROKE, up ? 0x208 : 0x207, 0); break;
            case 3: post(mw, WM_MOUSESTROKE, up ? 0x205 : 0x204, 0); break;
            case 4: if (!up) post(mw, WM_MOUSESTROKE, 0x20A, 120); break;
            case 5: if (!up) post(mw, WM_MOUSESTROKE, 0x20A, -120); break;
            case 8: post(mw, WM_MOUSESTROKE, up ? 0x20C : 0x20B, 1); break;
            case 9: post(mw, WM_MOUSESTROKE, up ? 0x20C : 0x20B, 2); break;
            }
        }
    }
    XRecordFreeData(d);
}

static void *capture(void *arg) {
    Display *data;
    XRecordRange *range;
    XRecordClientSpec clients = XRecordAllClients;
    XRecordContext ctx;
    int major, minor;
    (void)arg;
    ctrl = XOpenDisplay(NULL);
    data = XOpenDisplay(NULL);
    if (!ctrl || !data || !XRecordQueryVersion(ctrl, &major, &minor) || !(range = XRecordAllocRange())) {
        fprintf(stderr, "KBHook: no X display with RECORD, input is not captured\n");
        ready = -1;
        return NULL;
    }
    XSynchronize(ctrl, True);
    oldHandler = XSetErrorHandler(onError);
    postAtom = XInternAtom(ctrl, "_SWF_PostMessageAtom", False);
    range->device_events.first = KeyPress;
    range->device_events.last = ButtonRelease;
    ctx = XRecordCreateContext(ctrl, 0, &clients, 1, &range, 1);
    if (!ctx || !XRecordEnableContext(data, ctx, onRecord, NULL))
        ready = -1;
    return NULL;
}

/* Starts the capture thread on the first call and waits (up to 1 s) until it records. */
static int startCapture(void) {
    pthread_t t;
    int i;
    if (__sync_bool_compare_and_swap(&started, 0, 1)) {
        if (pthread_create(&t, NULL, capture, NULL) != 0) { ready = -1; return 0; }
        pthread_detach(t);
    }
    for (i = 0; i < 100 && ready == 0; i++) usleep(10000);
    return ready == 1;
}

int installhook(void *hwnd)      { kbWnd = (Window)hwnd; return startCapture(); }
int installmousehook(void *hwnd) { msWnd = (Window)hwnd; return startCapture(); }
int enablehook(int enable)       { kbOn = enable; return 1; }
int enablemousehook(int enable)  { msOn = enable; return 1; }
int removehook(void)             { kbWnd = 0; return 1; }
int removemousehook(void)        { msWnd = 0; return 1; }

void GetVKName(unsigned vk, uint16_t *name) {
    char buf[32] = "";
    int i;
    if ((vk >= 0x41 && vk <= 0x5A) || (vk >= 0x30 && vk <= 0x39)) sprintf(buf, "%c", vk);
    else if (vk >= 0x70 && vk <= 0x87) sprintf(buf, "F%u", vk - 0x6F);
    else if (vk >= 0x60 && vk <= 0x69) sprintf(buf, "Num %u", vk - 0x60);
    else
        for (i = 0; i < NKEYS; i++)
            if (keys[i].vk == vk) { snprintf(buf, sizeof buf, "%s", keys[i].name); break; }
    for (i = 0; buf[i]; i++) name[i] = (uint8_t)buf[i];
    name[i] = 0;
}

int VKToFWCode(int vk) {
    int i;
    if (vk >= 0x41 && vk <= 0x5A) return 0x04 + vk - 0x41;   /* A-Z */
    if (vk >= 0x31 && vk <= 0x39) return 0x1E + vk - 0x31;   /* 1-9 */
    if (vk == 0x30) return 0x27;                             /* 0 */
    if (vk >= 0x70 && vk <= 0x7B) return 0x3A + vk - 0x70;   /* F1-F12 */
    if (vk >= 0x7C && vk <= 0x83) return 0x68 + vk - 0x7C;   /* F13-F20 */
    if (vk >= 0x61 && vk <= 0x69) return 0x59 + vk - 0x61;   /* Num 1-9 */
    if (vk == 0x60) return 0x62;                             /* Num 0 */
    for (i = 0; i < NKEYS; i++)
        if (keys[i].vk == vk) return keys[i].fw;
    return 0;
}

int FWCodeToVK(int fw) {
    int i;
    fw &= 0x7F;                                              /* an up code names the same key */
    if (fw >= 0x04 && fw <= 0x1D) return 0x41 + fw - 0x04;
    if (fw >= 0x1E && fw <= 0x26) return 0x31 + fw - 0x1E;
    if (fw == 0x27) return 0x30;
    if (fw >= 0x3A && fw <= 0x45) return 0x70 + fw - 0x3A;
    if (fw >= 0x68 && fw <= 0x6F) return 0x7C + fw - 0x68;
    if (fw >= 0x59 && fw <= 0x61) return 0x61 + fw - 0x59;
    if (fw == 0x62) return 0x60;
    if (fw == 0x32) return 0xDC;                             /* non-US # (same key as \) */
    for (i = 0; i < NKEYS; i++)
        if (keys[i].fw == fw) return keys[i].vk;
    return 0;
}
