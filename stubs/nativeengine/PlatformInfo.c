/* Stand-in for the native engine and renderer (libnativeengine): the native side of 015_IxtarexEngine/src/PlatformInfo.cs. */
#include "stub.h"

STUB_EXPORT void *PlatformInfo_GetDeviceRegion(void) { return NULL; }
/* The stand-in phone has no advertising id: no native string. */
STUB_EXPORT void *PlatformInfo_GetIdfa_private(void) { return NULL; }

#include <stdint.h>
#include <sys/statvfs.h>

/* The total and available bytes of the volume that holds the working directory. */
STUB_EXPORT void PlatformInfo_GetDiskSpaceInfo_private(uint64_t *total, uint64_t *available)
{
    struct statvfs fs;
    if (statvfs(".", &fs) != 0)
        return;
    *total = (uint64_t)fs.f_blocks * fs.f_frsize;
    *available = (uint64_t)fs.f_bavail * fs.f_frsize;
}

/* The screen: the stand-in renders to no display, so it reports no size in pixels or inches (its
 * render targets, which the UI's stage takes, are 1920 by 1080: boot.c); it draws at the baseline
 * density (160 dpi, a scale of 1) and is not scaled. */
STUB_EXPORT int32_t PlatformInfo_GetScreenPixelWidth(void) { return 0; }
STUB_EXPORT int32_t PlatformInfo_GetScreenPixelHeight(void) { return 0; }
STUB_EXPORT float PlatformInfo_GetScreenInchWidth(void) { return 0; }
STUB_EXPORT float PlatformInfo_GetScreenInchHeight(void) { return 0; }
STUB_EXPORT int32_t PlatformInfo_GetDensityDpi(void) { return 160; }
STUB_EXPORT float PlatformInfo_GetDensity(void) { return 1; }
STUB_EXPORT float PlatformInfo_GetScreenScale(void) { return 1; }

#include <time.h>

/* A steady clock in milliseconds (the elapsed time between two readings is what callers use). */
STUB_EXPORT int64_t PlatformInfo_GetTimeMS(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (int64_t)now.tv_sec * 1000 + now.tv_nsec / 1000000;
}

/* The phone's clipboard: it keeps the last text copied, which the host reads back
 * (NativeEngineStandIn_Clipboard; NULL while nothing is copied). */
STUB_EXPORT void PlatformInfo_CopyTextToClipBoard(const char *text)
{
    stub_set_str(NULL, "PlatformInfo.Clipboard", text);
}

STUB_EXPORT const char *NativeEngineStandIn_Clipboard(void)
{
    return stub_get_str(NULL, "PlatformInfo.Clipboard");
}
