/* Stand-in for the native engine (libnativeengine): the native side of what the game's start calls
 * beside the boot. The engine is no development build. The application's preferences (AppPreferences)
 * are the device's key/value store: here they are kept, as text, for the life of the process. */
#define _POSIX_C_SOURCE 200809L

#include "stub.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ---- AppPreferences ---- */

static const char *preference(const char *key)
{
    char name[512];
    snprintf(name, sizeof name, "AppPreferences.%s", key);
    return stub_get_str(NULL, name);
}

static void set_preference(const char *key, const char *value)
{
    char name[512];
    snprintf(name, sizeof name, "AppPreferences.%s", key);
    stub_set_str(NULL, name, value);
}

STUB_EXPORT void AppPreferences_Destruct(void *self)
{
    stub_free(self);
}

/* The caller copies the text and frees nothing: it stays in this thread's buffer until its next call. */
STUB_EXPORT const char *AppPreferences_GetPreferenceAsString(const char *key, const char *defaultValue)
{
    static _Thread_local char *result;
    const char *value = preference(key);
    free(result);
    result = value ? strdup(value) : defaultValue ? strdup(defaultValue) : NULL;
    return result;
}

STUB_EXPORT int AppPreferences_GetPreferenceAsInt(const char *key, int defaultValue)
{
    const char *value = preference(key);
    return value ? atoi(value) : defaultValue;
}

STUB_EXPORT float AppPreferences_GetPreferenceAsFloat(const char *key, float defaultValue)
{
    const char *value = preference(key);
    return value ? strtof(value, NULL) : defaultValue;
}

STUB_EXPORT bool AppPreferences_GetPreferenceAsBool(const char *key, bool defaultValue)
{
    const char *value = preference(key);
    return value ? atoi(value) != 0 : defaultValue;
}

STUB_EXPORT void AppPreferences_SetPreference(const char *key, bool value)
{
    set_preference(key, value ? "1" : "0");
}

STUB_EXPORT void AppPreferences_SetPreference0(const char *key, int value)
{
    char text[32];
    snprintf(text, sizeof text, "%d", value);
    set_preference(key, text);
}

STUB_EXPORT void AppPreferences_SetPreference1(const char *key, float value)
{
    char text[64];
    snprintf(text, sizeof text, "%.9g", value);
    set_preference(key, text);
}

STUB_EXPORT void AppPreferences_SetPreference2(const char *key, const char *value)
{
    set_preference(key, value ? value : "");
}

/* ---- PlatformInfo ---- */

/* The engine stand-in is no development build of the engine, unless the host runs it as one
 * (NativeEngineStandIn_SetDevelopment: a developer's build, with its debug menu). */
static bool development;

STUB_EXPORT void NativeEngineStandIn_SetDevelopment(bool value)
{
    development = value;
}

STUB_EXPORT bool PlatformInfo_IsDevelopment(void)
{
    return development;
}

/* The phone's own review prompt is not here: a review goes through the store's review page. */
STUB_EXPORT bool GameApplication_CanShowNativeReviewPrompt(void)
{
    return false;
}
