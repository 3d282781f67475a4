/* Stand-in for the online libraries (libNativeAtlas): the native side of 009_atlas/src/atlas/PopUpsLib.cs.
 * No pop-up is ever shown here; the default layouts the program gives once the bridge is up are taken. */
#include "stub.h"

STUB_EXPORT int32_t ATLAS_PopUpsSetDefaultLayout(const char *jsonPopUpPosition) { return 0; }
STUB_EXPORT int32_t ATLAS_PopUpsSetDefaultAnimatedLayout(const char *jsonPopUpPosition) { return 0; }
