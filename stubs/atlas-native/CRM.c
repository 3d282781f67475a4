/* Stand-in for the online libraries (libNativeAtlas): the native side of 009_atlas/src/atlas/CRM.cs.
 * The CRM configuration the program pushes is taken and the IAP store refreshes its catalogue on it
 * (IAPManager.c); the stand-in has no pointcut engine, so nothing is triggered from it. */
#include "stub.h"

void atlas_iap_refresh(void);

STUB_EXPORT int32_t ATLAS_PushCrmConfig(const char *config)
{
    atlas_iap_refresh();
    return 0;
}
