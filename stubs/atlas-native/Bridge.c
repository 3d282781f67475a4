/* Stand-in for the online libraries (libNativeAtlas): the native side of 009_atlas/src/atlas/Bridge.cs.
 * As the library does, the bridge answers its initialization on its next update, on the program's
 * thread: it calls the initialization callback back, and the first time after its creation it has its
 * user profile ready and calls the user profile's callback back with a success code. */
#include "stub.h"
#include <stdlib.h>

typedef void (*InitCallback)(const char *message);
typedef void (*UserProfileInitCallback)(int32_t responseCode);

/* atlas.ResponseValue.SUCCESS; the user profile's response code for a profile that is ready. */
#define RESPONSE_SUCCESS 0
#define PROFILE_READY 0

static InitCallback pendingInit;
static UserProfileInitCallback userProfileInit;
static bool profileReady;

STUB_EXPORT int32_t ATLAS_CreateFromJson(const char *creationSettings) { return 0; }

STUB_EXPORT int32_t ATLAS_Destroy(void)
{
    /* A bridge created again loads its user profile again. */
    pendingInit = NULL;
    profileReady = false;
    return 0;
}

STUB_EXPORT int32_t ATLAS_FreeUnmanagedMemory(void **data)
{
    /* The library hands out memory from malloc; the caller gives it back here. */
    free(*data);
    *data = NULL;
    return 0;
}

STUB_EXPORT int32_t ATLAS_InitializeBridge(void *cb)
{
    pendingInit = (InitCallback)cb;
    return RESPONSE_SUCCESS;
}

STUB_EXPORT int32_t ATLAS_RegisterUserProfileInitCallback(void *cb)
{
    userProfileInit = (UserProfileInitCallback)cb;
    return RESPONSE_SUCCESS;
}

STUB_EXPORT void ATLAS_RegisterReadStreamingAssetCallback(void *cb) { }
STUB_EXPORT void ATLAS_SetApplicationDataPath(const char *sb) { }

STUB_EXPORT void ATLAS_Update(uint32_t dt)
{
    InitCallback init = pendingInit;
    if (!init)
        return;
    pendingInit = NULL;
    init("");
    if (!profileReady) {
        profileReady = true;
        if (userProfileInit)
            userProfileInit(PROFILE_READY);
    }
}

/* The app goes to the background and comes back: the library has no work of its own to hold. */
STUB_EXPORT int32_t ATLAS_Pause(void) { return RESPONSE_SUCCESS; }
STUB_EXPORT int32_t ATLAS_Resume(void) { return RESPONSE_SUCCESS; }
