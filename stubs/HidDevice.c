/*
 * Stand-in for the mouse maker's HidDevice.dll (loaded as libHidDevice.so): an emulated mouse kept in
 * process memory, speaking the feature-report protocol of App.UsbDriver.
 *
 * - HidDevice_Open(hwnd, devMsg, 0) posts devMsg (wParam 1, lParam -> DEVICE_STATE, bOpen 1) for each
 *   captured interface (IDs 1..n in capture order) to hwnd as the _SWF_PostMessageAtom X ClientMessage
 *   Mono turns into a WndProc call. The DEVICE_STATEs live in a block mapped below 0x80000000 (only 32
 *   bits of lParam travel) and are never freed.
 * - SetFeature/GetFeature: 5 profile blocks of 0x284 bytes (with defaults), 50 macro frames, current
 *   profile, cyclic count, firmware version (GetFeature with buf[0] = 0 answers B0 55 AA version).
 *   Nothing is persisted.
 *
 * Environment:
 *   MOUSE_STUB_LOG=file   every SetFeature appends one line: its first 16 bytes in hex ("0C C7 0B 01 ...").
 *   MOUSE_STUB_FIFO=path  at Open the FIFO is created (if absent) and read line by line, reopened after
 *                         each writer closes it. Commands (the user's hand):
 *     unplug    post removals (bOpen 0) of all interfaces; SetFeature then fails until plug
 *     plug      post the arrivals again (same IDs)
 *     dpi N     DPI button: read callback (command interface ID) gets 03 A3 N x y of the current profile
 *     button N  launch button: read callback gets 03 A5 00 N (N = firmware button index)
 */
#define _GNU_SOURCE
#include <X11/Xlib.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>

typedef struct { uint32_t Usage, UsagePage; } __attribute__((packed)) USAGE_DEVICE;
typedef struct { uint32_t VendorID, ProductID, DeviceNumber; USAGE_DEVICE UsageDevice[10]; }
    __attribute__((packed)) CAPTURE_HID_DEVICE;
typedef struct { int32_t bOpen; uint16_t ID, VID, PID, Usage, UsagePage; } __attribute__((packed)) DEVICE_STATE;
typedef void (*HID_READ_CB)(int id, uint8_t *buf, int len);

#define PSIZE 0x284
#define MSIZE 0x805

static pthread_mutex_t mtx = PTHREAD_MUTEX_INITIALIZER;
static CAPTURE_HID_DEVICE cap;
static HID_READ_CB readcb;
static unsigned long hwnd, devmsg;
static DEVICE_STATE *states;   /* [0..9] arrivals, [10..19] removals */
static uint8_t prof[5][PSIZE], macro[50][MSIZE];
static int inited, curprof, selprof, selmacro, cyclic, plugged;
static const uint8_t version = 0x01;
static pthread_t fifo_thread;
static int fifo_started;

/* ---- posting over X, as Mono's X11 driver takes a posted message ---- */
static __thread Display *mine;
static XErrorHandler olderr;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static int quiet(Display *d, XErrorEvent *e) { return d == mine ? 0 : olderr(d, e); }
static void hook(void) { olderr = XSetErrorHandler(quiet); }

static void post(unsigned long w, long msg, long wp, long lp)
{
    Display *d;
    XEvent ev;

    pthread_once(&once, hook);
    if (!w || !(d = mine = XOpenDisplay(NULL)))
        return;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = w;
    ev.xclient.message_type = XInternAtom(d, "_SWF_PostMessageAtom", False);
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = w;
    ev.xclient.data.l[1] = msg;
    ev.xclient.data.l[2] = wp;
    ev.xclient.data.l[3] = lp;
    XSendEvent(d, w, False, 0, &ev);
    XSync(d, False);
    XCloseDisplay(d);
    mine = NULL;
}

static DEVICE_STATE *lowblock(void)
{
    uintptr_t a;
    void *p;

    for (a = 0x10000000; a < 0x80000000; a += 0x1000000) {
        p = mmap((void *)a, 4096, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        if (p != MAP_FAILED && (uintptr_t)p < 0x80000000)
            return p;
        if (p != MAP_FAILED)
            munmap(p, 4096);
    }
    return NULL;
}

/* Posts arrival (open = 1) or removal (open = 0) of every captured interface. */
static void announce(int open)
{
    unsigned long w, m;
    int i, n;

    pthread_mutex_lock(&mtx);
    plugged = open;
    w = hwnd;
    m = devmsg;
    n = cap.DeviceNumber < 10 ? cap.DeviceNumber : 10;
    pthread_mutex_unlock(&mtx);
    for (i = 0; states && i < n; i++)
        post(w, m, 1, (long)(uintptr_t)&states[open ? i : 10 + i]);
}

/* ---- device state ---- */
static void defaults(int p)
{
    static const uint8_t dpi[5] = { 16, 32, 48, 96, 164 };    /* 800 1600 2400 4800 8200, as the program's */
    static const uint8_t rgb[7][3] = { { 0x8C, 0, 0 }, { 0xC6, 0x01, 0x0B }, { 0xFE, 0, 0 }, { 0xF8, 0x56, 0x01 },
                                       { 0xFC, 0x87, 0x20 }, { 0xFA, 0xD5, 0x2E }, { 0xFF, 0xFF, 0x01 } };
    /* firmware buttons 0..9: left, right, wheel down, back, middle, DPI cycle+, forward, off, wheel up, off */
    static const uint8_t btn[10][2] = { { 1, 1 }, { 1, 2 }, { 0, 1 }, { 1, 8 }, { 1, 4 },
                                        { 0x0B, 0 }, { 1, 16 }, { 0xFF, 0 }, { 0, 0 }, { 0xFF, 0 } };
    static const uint8_t breath[4] = { 0x5C, 0x90, 0xC5, 0xFA };
    uint8_t *b = prof[p];
    char name[16];
    int i, k;

    memset(b, 0, PSIZE);
    b[4] = 0x00;                        /* 1000 Hz */
    b[5] = 2;                           /* lift-off off, height 2 */
    b[6] = 0x02;                        /* sync with system on (bit 0 clear), lighting on */
    b[7] = 0x41;                        /* allowed levels nibble 4 (= Stage5), current level 1 */
    for (i = 0; i < 5; i++)
        b[8 + 2 * i] = b[9 + 2 * i] = dpi[i];
    b[0x12] = 240;                      /* brightness 100 */
    memcpy(b + 0x13, rgb, sizeof rgb);
    b[0x28] = 3;                        /* buttons 1-4: cycle */
    b[0x29] = 4;                        /* 2 s */
    b[0x2B] = 2;
    memcpy(b + 0x2C, "\xF0\xFE\x00\x00\xF0\xFF\xFF\x01", 8);
    for (k = 0; k < 4; k++) {           /* breathing blocks: (02) 3 s, 01, 01, one point */
        i = breath[k] + (k > 0);
        if (k > 0)
            b[breath[k]] = 2;
        b[i] = 3;
        b[i + 1] = b[i + 2] = b[i + 3] = 1;
        memcpy(b + i + 4, "\xF0\xFE\x00\x00", 4);
    }
    for (i = 0; i < 10; i++) {
        b[0x137 + 5 * i] = btn[i][0];
        b[0x138 + 5 * i] = btn[i][1];
    }
    snprintf(name, sizeof name, "Profile%d", p + 1);
    for (i = 0; name[i]; i++)
        b[0x184 + 2 * i] = name[i];     /* UTF-16LE */
}

static void init(void)
{
    int p;

    if (inited)
        return;
    for (p = 0; p < 5; p++)
        defaults(p);
    inited = 1;
}

static void logcmd(const uint8_t *buf, uint32_t len)
{
    const char *path = getenv("MOUSE_STUB_LOG");
    FILE *f;
    uint32_t i;

    if (!path || !(f = fopen(path, "a")))
        return;
    for (i = 0; i < len && i < 16; i++)
        fprintf(f, i ? " %02X" : "%02X", buf[i]);
    fputc('\n', f);
    fclose(f);
}

static uint8_t cksum(const uint8_t *b, int n)
{
    int s = 0;

    while (n--)
        s += *b++;
    return (uint8_t)-s;
}

/* ---- the user's hand ---- */
static uint8_t report[8];

/* Runs the managed callback on a short-lived thread: the runtime attaches the thread that enters
   managed code, and one that stays blocked on the FIFO would then keep the runtime from shutting down. */
static void *report_main(void *arg)
{
    HID_READ_CB cb;
    int i, id = 1;

    pthread_mutex_lock(&mtx);
    cb = readcb;
    for (i = 0; i < 10 && i < (int)cap.DeviceNumber; i++)
        if (cap.UsageDevice[i].Usage == 0x4B && cap.UsageDevice[i].UsagePage == 0x08) {
            id = i + 1;
            break;
        }
    pthread_mutex_unlock(&mtx);
    if (cb)
        cb(id, report, sizeof report);
    return arg;
}

static void callback(uint8_t code, uint8_t a, uint8_t x, uint8_t y)
{
    pthread_t t;
    uint8_t r[8] = { 0x03, code, a, x, y };

    memcpy(report, r, sizeof r);
    if (pthread_create(&t, NULL, report_main, NULL) == 0)
        pthread_join(t, NULL);
}

static void *fifo_main(void *arg)
{
    const char *path = arg;
    char line[128];
    unsigned n;
    uint8_t x, y;
    FILE *f;

    for (;;) {
        if (!(f = fopen(path, "r")))
            return NULL;
        while (fgets(line, sizeof line, f)) {
            if (strncmp(line, "unplug", 6) == 0)
                announce(0);
            else if (strncmp(line, "plug", 4) == 0)
                announce(1);
            else if (sscanf(line, "dpi %u", &n) == 1) {
                pthread_mutex_lock(&mtx);
                x = n < 5 ? prof[curprof][8 + 2 * n] : 0;
                y = n < 5 ? prof[curprof][9 + 2 * n] : 0;
                if (n < 5)
                    prof[curprof][7] = (prof[curprof][7] & 0xF0) | n;
                pthread_mutex_unlock(&mtx);
                callback(0xA3, n, x, y);
            } else if (sscanf(line, "button %u", &n) == 1)
                callback(0xA5, 0, n, 0);
        }
        fclose(f);
    }
}

/* ---- exports ---- */
void HidDevice_SetCaptureDevice(CAPTURE_HID_DEVICE *dev, uint32_t productID)
{
    (void)productID;
    pthread_mutex_lock(&mtx);
    cap = *dev;
    pthread_mutex_unlock(&mtx);
}

void HidDevice_SetReadCallBack(HID_READ_CB cb, uint32_t productID)
{
    (void)productID;
    pthread_mutex_lock(&mtx);
    readcb = cb;
    pthread_mutex_unlock(&mtx);
}

int HidDevice_Open(void *handle, uint32_t devMsg, uint32_t productID)
{
    const char *fifo = getenv("MOUSE_STUB_FIFO");
    int i;

    (void)productID;
    pthread_mutex_lock(&mtx);
    init();
    hwnd = (unsigned long)(uintptr_t)handle;
    devmsg = devMsg;
    if (!states && (states = lowblock()))
        for (i = 0; i < 20; i++) {
            states[i].bOpen = i < 10;
            states[i].ID = i % 10 + 1;
            states[i].VID = cap.VendorID;
            states[i].PID = cap.ProductID;
            states[i].Usage = cap.UsageDevice[i % 10].Usage;
            states[i].UsagePage = cap.UsageDevice[i % 10].UsagePage;
        }
    if (fifo && !fifo_started) {
        mkfifo(fifo, 0666);
        fifo_started = pthread_create(&fifo_thread, NULL, fifo_main, strdup(fifo)) == 0;
        if (fifo_started)
            pthread_detach(fifo_thread);
    }
    pthread_mutex_unlock(&mtx);
    if (!states)
        return 0;
    announce(1);
    return 1;
}

void HidDevice_Close(uint32_t productID)
{
    (void)productID;
    pthread_mutex_lock(&mtx);
    hwnd = 0;
    pthread_mutex_unlock(&mtx);
}

int HidDevice_SetFeature(uint32_t id, uint8_t *buf, uint32_t len, uint32_t productID)
{
    (void)id; (void)productID;
    logcmd(buf, len);
    pthread_mutex_lock(&mtx);
    init();
    if (!plugged) {
        pthread_mutex_unlock(&mtx);
        return 0;
    }
    if (len >= 4 && buf[0] == 0x0C && buf[1] == 0xC4) {
        switch (buf[2]) {
        case 0x07: if (buf[3] < 5) curprof = buf[3]; break;               /* SetProfileID */
        case 0x0A: if (buf[3] < 5) defaults(buf[3]); break;               /* ResetToDefault */
        case 0x0C: if (buf[3] < 5) selprof = buf[3]; break;               /* Read/WriteProfileData */
        case 0x0B: if (buf[3] < 50) selmacro = buf[3]; break;             /* Read/WriteMacroData */
        case 0x12: if (len < 5 || buf[4] == 0) cyclic = buf[3]; break;    /* SetCyclicProfile */
        }
    } else if (len > 4 && buf[0] == 0x05 && buf[2] < 5)                    /* profile frame */
        memcpy(prof[buf[2]] + 4, buf + 4, (len < PSIZE ? len : PSIZE) - 4);
    else if (len > 4 && buf[0] == 0x04 && buf[2] < 50)                     /* macro frame */
        memcpy(macro[buf[2]] + 4, buf + 4, (len < MSIZE ? len : MSIZE) - 4);
    pthread_mutex_unlock(&mtx);
    return 1;
}

int HidDevice_GetFeature(uint32_t id, uint8_t *buf, uint32_t len, uint32_t productID)
{
    uint8_t *src = NULL;
    uint32_t size = 0;

    (void)id; (void)productID;
    if (len < 5)
        return 0;
    pthread_mutex_lock(&mtx);
    init();
    if (buf[0] == 0x05) {
        src = prof[selprof];
        size = PSIZE;
        buf[2] = selprof;
    } else if (buf[0] == 0x04) {
        src = macro[selmacro];
        size = MSIZE;
        buf[2] = selmacro;
    }
    if (src) {                          /* B0 id p/b cksum data... */
        buf[1] = buf[0];
        buf[0] = 0xB0;
        size = (len < size ? len : size) - 4;
        memcpy(buf + 4, src + 4, size);
        buf[3] = cksum(buf + 4, src == prof[selprof] ? size : size - 1); /* as UsbDriver sums */
    } else if (buf[0] == 0x0B) {        /* macro name list: none */
        memset(buf, 0, len);
        buf[0] = 0xB0;
    } else {                            /* firmware version */
        buf[1] = 0xB0;
        buf[2] = 0x55;
        buf[3] = 0xAA;
        buf[4] = version;
    }
    pthread_mutex_unlock(&mtx);
    return 1;
}

/* Declared by the program but not called for this mouse: minimal answers. */
float HidDevice_Version(uint16_t *date)
{
    if (date)
        date[0] = 0;
    return 1.0f;
}

void *HidDevice_GETCAPS(uint32_t id, uint32_t productID)
{
    static uint8_t caps[64];

    (void)id; (void)productID;
    caps[8] = PSIZE & 0xFF;             /* FeatureReportByteLength */
    caps[9] = PSIZE >> 8;
    return caps;
}

int HidDevice_PowerSuspend(uint32_t productID) { (void)productID; return 1; }
uint16_t HidDevice_GetDevVersion(uint32_t productID) { (void)productID; return version; }
int HidDevice_Write(uint32_t id, uint8_t *buf, uint32_t len, uint32_t productID)
{
    return HidDevice_SetFeature(id, buf, len, productID);
}
int HidDevice_SetOutputReport(uint32_t id, uint8_t *buf, uint32_t len, uint32_t productID)
{
    return HidDevice_SetFeature(id, buf, len, productID);
}
int HidDevice_GetInputReport(uint32_t id, uint8_t *buf, uint32_t len, uint32_t productID)
{
    return HidDevice_GetFeature(id, buf, len, productID);
}
