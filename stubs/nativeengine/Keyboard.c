/* Stand-in for the native engine and renderer (libnativeengine): the native side of 015_IxtarexEngine/src/Keyboard.cs. */
#include "stub.h"

STUB_EXPORT void Keyboard_Destruct(void *self) { stub_free(self); }
STUB_EXPORT void *Keyboard_Construct(void *callback) { return stub_new(); }
