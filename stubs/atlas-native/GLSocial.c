/* Stand-in for the online libraries' social networks (libNativeAtlas's GLSocial): no social network
 * (Facebook, Google, ...) is signed in on this device, and a sign-in is refused: its callback is told at
 * once that the network stays disconnected. */
#include "stub.h"
#include <stdbool.h>

STUB_EXPORT bool ATLAS_GLSocialIsLoggedIn(int32_t sns) { return false; }

/* atlas.ResponseValue.SUCCESS: the request was taken. */
#define RESPONSE_SUCCESS 0

/* GLSocialManager.GLSocial_SNSLoginChangedCallback: the network, whether it is connected (a 4-byte bool, as
 * the delegate takes it) and the error's message. */
typedef void (*LoginChangedFunction)(int32_t sns, int32_t connected, const char *errorMsg);

STUB_EXPORT int32_t ATLAS_GLSocialLogin(int32_t sns, LoginChangedFunction cb)
{
    cb(sns, 0, "sign-in refused");
    return RESPONSE_SUCCESS;
}
