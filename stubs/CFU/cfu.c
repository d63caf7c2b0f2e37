/*
 * Stand-in for the vendor's CFU library, the device side of a firmware update
 * (src/windows_daltazo_cfu/DfuApi.cs). It is not the real library: it takes RtkCfu's calls in
 * their order, checks that the offer and payload files it is given exist, and on
 * RTKCFUStartUpdate reads the payloads through, reporting progress to the registered callback up
 * to 100. Built by the test project with gcc. Signatures follow DfuApi's DllImports (cdecl); paths
 * come as narrow strings. Every call returns 0 on success.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* HidDrive.HID_REPORRID_INFO and HID_DEVICE_CONFIG, packed */
#pragma pack(push, 1)
typedef struct {
    uint8_t ReportID;
    uint16_t Usage, ReportSize;
    int32_t inOutFeature;
} HID_REPORRID_INFO;

typedef struct {
    uint16_t Vid, Pid, UsagePage, UsageTlc;
    uint8_t ReportNumber;
    HID_REPORRID_INFO Reports[20];
} HID_DEVICE_CONFIG;
#pragma pack(pop)

/* DfuApi.UPDATE_CONFIG, UPDATE_CALLBACK_INFO, UpdateStatusCallback, IC_PARTNUMBER */
typedef struct {
    uint8_t forceIgnoreVersion, forceReset;
} UPDATE_CONFIG;

typedef struct {
    uint32_t percentage, status;
} UPDATE_CALLBACK_INFO;

typedef void (*update_cb)(void *device, UPDATE_CALLBACK_INFO info);

enum { PARTNUMBER_8762E, PARTNUMBER_8763E_MOUSE };

/* The steps of one part's update, in the order the calls must come. */
enum { IDLE, CONSTRAINED, CONFIGURED, INITED, ADDING, ADDED, OPEN };

#define BANKS 2
#define CHUNK 64 /* payload bytes sent at a time */

static int step;
static int is762;
static char *payloads[BANKS];
static int images;
static int endpoint; /* the handle given out is its address */
static update_cb callback;

static void reset(void)
{
    for (int i = 0; i < images; i++)
        free(payloads[i]);
    images = 0;
    callback = NULL;
    step = IDLE;
}

static int exists(const char *path)
{
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (f)
        fclose(f);
    return f != NULL;
}

static void report(uint32_t percentage, uint32_t status)
{
    UPDATE_CALLBACK_INFO info = { percentage, status };
    if (callback)
        callback(&endpoint, info);
}

/* Starts a part's session on this device; whatever an earlier part left behind is dropped. */
int RTKHIDSetDeviceConstraint(HID_DEVICE_CONFIG config)
{
    reset();
    if (!config.Vid || !config.Pid)
        return 1;
    step = CONSTRAINED;
    return 0;
}

int RTKCFUSetDeviceConfig(HID_DEVICE_CONFIG config, int is762_)
{
    (void)config;
    if (step != CONSTRAINED)
        return 1;
    is762 = is762_;
    step = CONFIGURED;
    return 0;
}

/* The part must be the one the device config was set for. */
int RTKCFUInit(int ic)
{
    if (step != CONFIGURED || (ic == PARTNUMBER_8762E) != (is762 != 0)
        || (ic != PARTNUMBER_8762E && ic != PARTNUMBER_8763E_MOUSE))
        return 1;
    step = INITED;
    return 0;
}

int RTKCFUSetUpdateConfig(UPDATE_CONFIG config)
{
    (void)config;
    return step == INITED ? 0 : 1;
}

int RTKCFUAddImageStart(void)
{
    if (step != INITED)
        return 1;
    step = ADDING;
    return 0;
}

/* 1: out of order or more than two banks; 2: a file is missing. */
int RTKCFUAddImage(const char *offer, const char *payload)
{
    if (step != ADDING || images == BANKS)
        return 1;
    if (!exists(offer) || !exists(payload))
        return 2;
    payloads[images++] = strdup(payload);
    return 0;
}

int RTKCFUAddImageStop(void)
{
    if (step != ADDING || images == 0)
        return 1;
    step = ADDED;
    return 0;
}

int RTKCFUOpenEndPoint(const char *devicePath, void **handle)
{
    if (step != ADDED || !devicePath || !*devicePath)
        return 1;
    *handle = &endpoint;
    step = OPEN;
    return 0;
}

int RTKCFURegisterUpdateStatusCallback(void *handle, update_cb cb)
{
    if (handle != &endpoint || step != OPEN)
        return 1;
    callback = cb;
    return 0;
}

/* Sends the payloads in chunks; status 0 while all goes well, 1 when a payload can't be read. */
int RTKCFUStartUpdate(void *handle)
{
    if (handle != &endpoint || step != OPEN)
        return 1;
    long total = 0, sent = 0;
    for (int i = 0; i < images; i++) {
        FILE *f = fopen(payloads[i], "rb");
        if (!f) {
            report(0, 1);
            return 2;
        }
        fseek(f, 0, SEEK_END);
        total += ftell(f);
        fclose(f);
    }
    char buf[CHUNK];
    for (int i = 0; i < images; i++) {
        FILE *f = fopen(payloads[i], "rb");
        if (!f) {
            report(total ? (uint32_t)(sent * 100 / total) : 0, 1);
            return 2;
        }
        size_t n;
        while ((n = fread(buf, 1, CHUNK, f)) > 0) {
            sent += (long)n;
            report((uint32_t)(sent * 100 / total), 0);
        }
        fclose(f);
    }
    if (total == 0)
        report(100, 0);
    return 0;
}

int RTKCFUUnRegisterUpdateStatusCallback(void *handle)
{
    if (handle != &endpoint)
        return 1;
    callback = NULL;
    return 0;
}

int RTKCFUCloseEndPoint(void *handle)
{
    if (handle != &endpoint || step != OPEN)
        return 1;
    step = ADDED;
    return 0;
}

int RTKCFUDeInit(void)
{
    reset();
    return 0;
}
