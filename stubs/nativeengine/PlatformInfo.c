/* Stand-in for the native engine and renderer (libnativeengine): the native side of 015_IxtarexEngine/src/PlatformInfo.cs. */
#include "stub.h"

STUB_EXPORT void *PlatformInfo_GetDeviceRegion(void) { return NULL; }
