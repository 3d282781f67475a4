/* Stand-in for the online libraries (libNativeAtlas): the native side of 009_atlas/src/atlas/Bridge.cs. */
#include "stub.h"
#include <stdlib.h>

STUB_EXPORT int32_t ATLAS_CreateFromJson(const char *creationSettings) { return 0; }
STUB_EXPORT int32_t ATLAS_Destroy(void) { return 0; }

STUB_EXPORT int32_t ATLAS_FreeUnmanagedMemory(void **data)
{
    /* The library hands out memory from malloc; the caller gives it back here. */
    free(*data);
    *data = NULL;
    return 0;
}

STUB_EXPORT void ATLAS_RegisterReadStreamingAssetCallback(void *cb) { }
STUB_EXPORT void ATLAS_SetApplicationDataPath(const char *sb) { }
STUB_EXPORT void ATLAS_Update(uint32_t dt) { }
