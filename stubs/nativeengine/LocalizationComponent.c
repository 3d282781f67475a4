/* Stand-in for the native engine and renderer (libnativeengine): the native side of 015_IxtarexEngine/src/LocalizationComponent.cs. */
#include "stub.h"

STUB_EXPORT void LocalizationComponent_Destruct(void *self) { stub_free(self); }
STUB_EXPORT void *LocalizationComponent_Construct(void) { return stub_new(); }
