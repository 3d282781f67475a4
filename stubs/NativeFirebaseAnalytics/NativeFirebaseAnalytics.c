/* Stand-in for the native Firebase Analytics plugin (libNativeFirebaseAnalytics), the phone's Firebase
 * SDK and the analytics servers not being here: the entry points that 002_IxtarexFirebaseAnalytics
 * calls. The user id and user properties are kept; a logged event goes nowhere. */
#include "stub.h"

#include <pthread.h>
#include <stdio.h>

typedef void (*OnGetAppInstanceIDCompleted)(const char *taskGUID, const char *appInstanceID);

static void *instance;
static OnGetAppInstanceIDCompleted onGetAppInstanceIDCompleted;
static pthread_mutex_t instance_lock = PTHREAD_MUTEX_INITIALIZER;

STUB_EXPORT void *GetNativeInstance(void)
{
    pthread_mutex_lock(&instance_lock);
    if (!instance)
        instance = stub_new();
    pthread_mutex_unlock(&instance_lock);
    return instance;
}

STUB_EXPORT void SetOnGetAppInstanceIDCompleted(OnGetAppInstanceIDCompleted callback) { onGetAppInstanceIDCompleted = callback; }

STUB_EXPORT void FirebaseAnalytics_LogEvent_private(void *self, const char *name, const char **parameters, short parameterCount) { }

STUB_EXPORT void FirebaseAnalytics_SetUserId_private(void *self, const char *id) { stub_set_str(self, "UserId", id); }

STUB_EXPORT void FirebaseAnalytics_SetUserProperty_private(void *self, const char *name, const char *value)
{
    char key[64];
    snprintf(key, sizeof key, "UserProperty.%s", name);
    stub_set_str(self, key, value);
}

/* The JNI bridge: its callbacks into the Java VM are not called, there being no VM here. */
STUB_EXPORT void *JNIWrapper_Construct(void *onAttachEnv, void *onDetachEnv, void *onGetClass) { return stub_new(); }
