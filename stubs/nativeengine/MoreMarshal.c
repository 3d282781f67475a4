/* Stand-in for the native engine and renderer (libnativeengine): the native side of 015_IxtarexEngine/src/MoreMarshal.cs.
 * A native string is a NUL-terminated UTF-8 buffer that its receiver destroys. */
#include "stub.h"
#include <stdlib.h>

STUB_EXPORT const char *MoreMarshal_NativeStringToString(const char *nativeString)
{
    return nativeString;
}

STUB_EXPORT void MoreMarshal_DestroyNativeString(char *nativeString)
{
    free(nativeString);
}
