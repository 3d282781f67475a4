/* Stand-in for the native engine and renderer (libnativeengine): the native side of 015_IxtarexEngine/src/PlatformInfo.cs. */
#include "stub.h"

STUB_EXPORT void *PlatformInfo_GetDeviceRegion(void) { return NULL; }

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
