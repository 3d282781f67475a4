/* Stand-in for the native Firebase App plugin (libNativeFirebaseApp), the phone's Firebase SDK not
 * being here: the entry points that 003_IxtarexFirebaseApp calls. An app is made from its options and
 * name, kept in the list of live apps, and read back through its wrapper; options hold the values they
 * are made from. */
#include "stub.h"

#include <pthread.h>
#include <stdlib.h>
#include <string.h>

/* The live native apps, a zero-terminated array as FirebaseApp_GetNativeApps hands it out. */
static void **apps;
static size_t app_count;
static pthread_mutex_t apps_lock = PTHREAD_MUTEX_INITIALIZER;

STUB_EXPORT void *FirebaseOptions_FromGoogleAppID(const char *googleAppID, const char *gcmSenderID)
{
    void *options = stub_new();
    stub_set_str(options, "GoogleAppID", googleAppID);
    stub_set_str(options, "GcmSenderID", gcmSenderID);
    return options;
}

/* A wrapper of the given native options, or of fresh empty ones for zero. */
STUB_EXPORT void *FirebaseOptions_Construct(void *nativeFirebaseOptions)
{
    void *self = stub_new();
    void *native = nativeFirebaseOptions ? nativeFirebaseOptions : stub_new();
    stub_set(self, "NativeInstance", &native, sizeof native);
    return self;
}

STUB_EXPORT void FirebaseOptions_Destruct(void *self) { stub_free(self); }

STUB_EXPORT void *FirebaseOptions_GetNativeInstance(void *self)
{
    void *native;
    stub_get(self, "NativeInstance", &native, sizeof native);
    return native;
}

STUB_EXPORT const char *FirebaseOptions_GetGoogleAppID(void *self) { return stub_get_str(FirebaseOptions_GetNativeInstance(self), "GoogleAppID"); }
STUB_EXPORT const char *FirebaseOptions_GetGcmSenderID(void *self) { return stub_get_str(FirebaseOptions_GetNativeInstance(self), "GcmSenderID"); }

/* Makes the app of this name from the options (a null name is the default app's); an app of that
 * name that already lives is handed back as it is. */
STUB_EXPORT void *FirebaseApp_InitializeApp(void *options, const char *name)
{
    if (!name)
        name = "[DEFAULT]";
    pthread_mutex_lock(&apps_lock);
    for (size_t i = 0; i < app_count; i++) {
        const char *appName = stub_get_str(apps[i], "Name");
        if (appName && strcmp(appName, name) == 0) {
            void *app = apps[i];
            pthread_mutex_unlock(&apps_lock);
            return app;
        }
    }
    void *app = stub_new();
    stub_set_str(app, "Name", name);
    stub_set(app, "Options", &options, sizeof options);
    apps = realloc(apps, (app_count + 2) * sizeof *apps);
    apps[app_count++] = app;
    apps[app_count] = NULL;
    pthread_mutex_unlock(&apps_lock);
    return app;
}

STUB_EXPORT void **FirebaseApp_GetNativeApps(void) { return apps; }

STUB_EXPORT void *FirebaseApp_Construct(void *nativeFirebaseApp)
{
    void *self = stub_new();
    stub_set(self, "NativeInstance", &nativeFirebaseApp, sizeof nativeFirebaseApp);
    return self;
}

STUB_EXPORT void FirebaseApp_Destruct(void *self) { stub_free(self); }

STUB_EXPORT void *FirebaseApp_GetNativeInstance(void *self)
{
    void *native;
    stub_get(self, "NativeInstance", &native, sizeof native);
    return native;
}

STUB_EXPORT const char *FirebaseApp_GetName(void *self) { return stub_get_str(FirebaseApp_GetNativeInstance(self), "Name"); }

STUB_EXPORT void *FirebaseApp_GetOptions(void *self)
{
    void *options;
    stub_get(FirebaseApp_GetNativeInstance(self), "Options", &options, sizeof options);
    return options;
}
