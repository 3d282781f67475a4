/* Stand-in for the online libraries (libNativeAtlas): the native side of 009_atlas/src/atlas/GameOptions.cs. */
#include "stub.h"

STUB_EXPORT int32_t ATLAS_GetDeviceSpecsSize(int32_t *size)
{
    *size = 0;
    return 0;
}

STUB_EXPORT int32_t ATLAS_GetIntEffectsSize(int32_t *size)
{
    *size = 0;
    return 0;
}

STUB_EXPORT int32_t ATLAS_GetBoolEffectsSize(int32_t *size)
{
    *size = 0;
    return 0;
}

STUB_EXPORT int32_t ATLAS_GetFloatEffectsSize(int32_t *size)
{
    *size = 0;
    return 0;
}

STUB_EXPORT int32_t ATLAS_GetStringEffectsSize(int32_t *size)
{
    *size = 0;
    return 0;
}

/* No performance profile is loaded: the output is left empty. */
STUB_EXPORT bool ATLAS_GetLoadedProfileName(char *output, const char *profileType)
{
    output[0] = 0;
    return false;
}
