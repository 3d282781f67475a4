/* Stand-in for the online libraries (libNativeAtlas): the native side of 009_atlas/src/atlas/CRM.cs.
 * The CRM configuration the program pushes is taken; the stand-in has no pointcut engine, so nothing
 * is triggered from it. */
#include "stub.h"

STUB_EXPORT int32_t ATLAS_PushCrmConfig(const char *config) { return 0; }
