/* Stand-in for the native engine's entry points that the Android launcher calls before the main loop
 * starts: the do-not-start flag (accepted; the managed side acts on its own copy) and the list of Java
 * classes the engine looks up through JNI, which it is handed as packed strings with their offsets.
 * There is no Java side here, so the list is accepted and not read. */
#include "stub.h"

STUB_EXPORT void MainLoop_SetDoNotStart_private(bool value)
{
}

STUB_EXPORT void MainLoop_RegisterAndroidJNIClassList(const char *osStrings, const intptr_t *osOffsets, int numOsOffsets,
                                                      const char *constStrings, const intptr_t *constOffsets,
                                                      int numConstOffsets)
{
}
