/* Stand-in for the native engine and renderer (libnativeengine): the native side of 015_IxtarexEngine/src/MenuManager.Native.cs. */
#include "stub.h"

STUB_EXPORT void MenuManager_SetLanguage_private(void *self, const char *language) { }
