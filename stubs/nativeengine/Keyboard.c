/* Stand-in for the native engine and renderer (libnativeengine): the native side of 015_IxtarexEngine/src/Keyboard.cs.
 * The phone's keys (its back key) reach the program as the keyboard's key changes: the keyboard reports itself
 * connected and keeps the callback it is constructed with, which NativeEngineStandIn_KeyEvent calls as the engine
 * does when a key goes down or up (the host's side: the tests press keys through it). */
#include "stub.h"

typedef void (*key_changed_fn)(int32_t key, bool isDown);
static key_changed_fn key_changed;

STUB_EXPORT void Keyboard_Destruct(void *self) { stub_free(self); }
STUB_EXPORT void *Keyboard_Construct(void *callback) { key_changed = (key_changed_fn)callback; return stub_new(); }
STUB_EXPORT bool Keyboard_GetIsConnected(void *self) { return true; }

STUB_EXPORT void NativeEngineStandIn_KeyEvent(int32_t key, bool isDown)
{
    if (key_changed)
        key_changed(key, isDown);
}
