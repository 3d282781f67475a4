/* Stand-in for the online libraries' social networks (libNativeAtlas's GLSocial): no social network
 * (Facebook, Google, ...) is signed in on this device. */
#include "stub.h"
#include <stdbool.h>

STUB_EXPORT bool ATLAS_GLSocialIsLoggedIn(int32_t sns) { return false; }
