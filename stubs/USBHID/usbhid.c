/*
 * Stand-in for the vendor's USBHID.dll, the device side of HidDrive (src/Common/HidDrive.cs).
 * It is not the real library: it acts as one mouse (VID 0x0BDA, PID 0xE763) and its receiver
 * (PID 0xE863), keeps what the program writes and answers the getters from that state, so the
 * program's code and its tests run without hardware. Built by the test project with gcc.
 * Signatures follow HidDrive's DllImports (cdecl); strings handed out are UTF-16.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>

#define VID 0x0BDA
#define PID_MOUSE 0xE763
#define PID_DONGLE 0xE863
#define BUTTONS 6
#define MACROS 4
#define MACRO_BYTES 250
#define REPORT_BYTES 55 /* macro bytes one write carries */

typedef void (*hotplug_cb)(char *data);
typedef void (*status_cb)(int32_t status);
typedef void (*msg_cb)(uint8_t *msg);

/* HidDrive.List_Dev */
typedef struct {
    const char16_t *hardware_id;
    int32_t vendor_id, product_id, revision;
    const char16_t *serial_number, *manufacturer_string, *product_string;
    int32_t usagePage, usage;
} List_Dev;

/* HidDrive.Dev_info */
typedef struct {
    int32_t vid, pid, usage_page, usage, revison;
    uint8_t Firmware_Version[4];
    uint8_t SN[7];
    uint8_t Battery, workmode;
} Dev_info;

/* The interfaces of both devices, as get_device_list reports them. */
static const List_Dev interfaces[] = {
    { u"hid#vid_0bda&pid_e863&col01", VID, PID_DONGLE, 1, u"0BDA_E863_v1.1.0.8", u"Stand-in", u"Wireless Dongle", 0xFFA0, 2 },
    { u"hid#vid_0bda&pid_e863&col02", VID, PID_DONGLE, 1, u"0BDA_E863_v1.1.0.8", u"Stand-in", u"Wireless Dongle", 0xFF07, 0x0212 },
    { u"hid#vid_0bda&pid_e863&col03", VID, PID_DONGLE, 1, u"0BDA_E863_v1.1.0.8", u"Stand-in", u"Wireless Dongle", 0xFF0B, 0x0104 },
    { u"hid#vid_0bda&pid_e763&col01", VID, PID_MOUSE, 1, u"0BDA_E763", u"Stand-in", u"Wireless Mouse", 0xFF07, 0x0212 },
    { u"hid#vid_0bda&pid_e763&col02", VID, PID_MOUSE, 1, u"0BDA_E763", u"Stand-in", u"Wireless Mouse", 0xFF0B, 0x0104 },
};

static int mouse_present = 1, dongle_present = 1;
static int refused_key; /* button index setkeymap_mus refuses, 0 for none */

/* The mouse's state. */
static int32_t keymap[BUTTONS];
static int32_t switching_hands, report_rate, lod, debounce;
static uint8_t dpi[32];
static int dpi_len;
static uint8_t macro[MACROS][MACRO_BYTES];
static int32_t macro_len[MACROS];

static hotplug_cb hotplug;
static status_cb wireless;
static msg_cb key_message;

static int present(int pid)
{
    return pid == PID_MOUSE ? mouse_present : pid == PID_DONGLE && dongle_present;
}

/* The mouse is reached by cable, or through the receiver over the air. */
static int reachable(void)
{
    return mouse_present || dongle_present;
}

/* Reads hex text into bytes; returns the byte count, or -1 if it does not fit. */
static int hex_to_bytes(const char *hex, uint8_t *out, int max)
{
    int n = (int)strlen(hex) / 2;
    if (n > max)
        return -1;
    for (int i = 0; i < n; i++) {
        char pair[3] = { hex[2 * i], hex[2 * i + 1], 0 };
        out[i] = (uint8_t)strtol(pair, NULL, 16);
    }
    return n;
}

/* ---- test control ---- */

/* Plugs or unplugs the mouse (by cable) and the receiver. */
void stub_set_present(int mouse, int dongle)
{
    mouse_present = mouse;
    dongle_present = dongle;
}

/* setkeymap_mus refuses this button index from now on (0: refuses none). */
void stub_refuse_key(int keyindex)
{
    refused_key = keyindex;
}

/* ---- devices ---- */

int32_t get_device_list(int32_t vid, int32_t pid, int32_t usagePage, int32_t usage, List_Dev *devlist)
{
    int n = 0;
    for (size_t i = 0; i < sizeof interfaces / sizeof interfaces[0]; i++) {
        const List_Dev *d = &interfaces[i];
        if (d->vendor_id == vid && d->product_id == pid && present(pid)
            && (usagePage == 0 || d->usagePage == usagePage) && (usage == 0 || d->usage == usage))
            devlist[n++] = *d;
    }
    return n;
}

int32_t device_open_mus(int32_t vid, int32_t pid)
{
    return vid == VID && present(pid) ? 0 : -1;
}

int32_t device_open_hardwareid(const char16_t *hardwareid)
{
    for (size_t i = 0; i < sizeof interfaces / sizeof interfaces[0]; i++) {
        const char16_t *a = interfaces[i].hardware_id, *b = hardwareid;
        while (*a && *a == *b)
            a++, b++;
        if (*a == *b)
            return present(interfaces[i].product_id) ? 0 : -1;
    }
    return -1;
}

int32_t device_close_mus(void)
{
    return 0;
}

int32_t get_device_info_mus(Dev_info *info)
{
    static const Dev_info mouse = { VID, PID_MOUSE, 0xFF07, 0x0212, 1, { 1, 0, 2, 5 },
                                    { 0x0a, 0x1b, 0x2c, 0x3d, 0x4e, 0x5f, 0x60 }, 80, 3 };
    if (!reachable()) {
        memset(info, 0, sizeof *info);
        return -1;
    }
    *info = mouse;
    return 0;
}

/* ---- writes, answered from the kept state by the getters ---- */

int32_t setkeymap_mus(int32_t keyindex, int32_t keycode, uint8_t *ack)
{
    if (!reachable() || keyindex < 1 || keyindex > BUTTONS || keyindex == refused_key)
        return -1;
    keymap[keyindex - 1] = keycode;
    return 0;
}

/* keymaps[i] is the code of button i + 1. */
int32_t getkeymap_mus(int32_t *keymaps)
{
    memcpy(keymaps, keymap, sizeof keymap);
    return BUTTONS;
}

int32_t set_switching_hands_mus(int32_t par, uint8_t *ack)
{
    if (!reachable())
        return -1;
    switching_hands = par;
    return 0;
}

int32_t get_switching_hands_mus(void)
{
    return switching_hands;
}

/* Writes one chunk of hex text at a byte offset of the macro; length is the macro's total. */
int32_t setmacro_mus(int32_t macro_index, int32_t offset, int32_t length, const char *data, uint8_t *ack)
{
    uint8_t bytes[REPORT_BYTES];
    int n = hex_to_bytes(data, bytes, REPORT_BYTES);
    if (!reachable() || macro_index < 0 || macro_index >= MACROS || n < 0 || offset < 0
        || offset + n > MACRO_BYTES)
        return -1;
    memcpy(macro[macro_index] + offset, bytes, n);
    macro_len[macro_index] = length;
    return 0;
}

/* Copies getlen bytes from offset into buff; returns the macro's total length. */
int32_t getmacrobuffer_mus(int32_t macro_index, int32_t offset, int32_t getlen, int32_t *buff)
{
    if (macro_index < 0 || macro_index >= MACROS || offset < 0 || offset + getlen > MACRO_BYTES)
        return -1;
    for (int i = 0; i < getlen; i++)
        buff[i] = macro[macro_index][offset + i];
    return macro_len[macro_index];
}

/* dpi is hex text: stage index, five stages, 00, five colour codes. */
int32_t setdpi_mus(const char *data, uint8_t *ack)
{
    int n = hex_to_bytes(data, dpi, sizeof dpi);
    if (!reachable() || n < 0)
        return -1;
    dpi_len = n;
    return 0;
}

/* arr gets the DPI bytes, the stage index first; returns their count. */
int32_t getdpi_mus(int32_t *arr)
{
    for (int i = 0; i < dpi_len; i++)
        arr[i] = dpi[i];
    return dpi_len;
}

int32_t set_usbreport_rate_mus(int32_t rate, uint8_t *ack)
{
    if (!reachable())
        return -1;
    report_rate = rate;
    return 0;
}

int32_t get_usbreport_rate_mus(int32_t *rate)
{
    rate[0] = report_rate;
    return 0;
}

/* lod is hex text, "01" or "02". */
int32_t setlod_mus(const char *data, uint8_t *ack)
{
    if (!reachable())
        return -1;
    lod = (int32_t)strtol(data, NULL, 16);
    return 0;
}

int32_t getlod_mus(int32_t *arr)
{
    arr[0] = lod;
    return 0;
}

int32_t set_debounce_time_mus(int32_t debouncetime, uint8_t *ack)
{
    if (!reachable())
        return -1;
    debounce = debouncetime;
    return 0;
}

int32_t get_debounce_time_mus(int32_t *arr)
{
    arr[0] = debounce;
    return 0;
}

/* ---- callbacks: kept as given, the managed side keeps the delegates alive ---- */

void set_hotplug_cb(int32_t vid, hotplug_cb cb)
{
    hotplug = cb;
}

int32_t set_wireless_status_callback(int32_t vid, int32_t pid, int32_t usagePage, int32_t usage, status_cb cb)
{
    wireless = cb;
    return vid == VID && present(pid) ? 0 : -1;
}

int32_t set_key_message_callback(int32_t vid, msg_cb cb)
{
    key_message = cb;
    return 0;
}

/* The link is up while the receiver is plugged in; it is reported through the wireless callback. */
int32_t get_status(void)
{
    int32_t status = dongle_present;
    if (wireless)
        wireless(status);
    return status;
}
