/* Stand-in for the native Crashlytics library (libNativeFirebaseCrashlytics) of the phone build, which is
 * not here: only the entry points that 017_IxtarexFirebaseCrashlytics calls. Starting it initialises the
 * reporter (Fabric) and calls back the callback the program registered; what the program reports (custom
 * keys, the user, log lines, non-fatal exceptions with their stack frames, fatal crashes) is kept in order
 * in one record, as the crash report that the real library would send. Nothing is sent anywhere and a
 * fatal crash does not end the process. CrashlyticsStandIn_GetRecord is the stand-in's own: it hands a copy
 * of the record to the tests, since the program has no call that reads a report back. */
#include <stdarg.h>
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))

typedef void (*callback_t)(void);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char *record;
static size_t record_length, record_size;

static void append(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    int n = vsnprintf(NULL, 0, format, args);
    va_end(args);
    if (n < 0)
        return;
    if (record_length + (size_t)n + 1 > record_size) {
        size_t size = record_size ? record_size : 4096;
        while (record_length + (size_t)n + 1 > size)
            size *= 2;
        char *grown = realloc(record, size);
        if (!grown)
            return;
        record = grown;
        record_size = size;
    }
    va_start(args, format);
    vsnprintf(record + record_length, (size_t)n + 1, format, args);
    va_end(args);
    record_length += (size_t)n;
}

#define TEXT(s) ((s) ? (s) : "")

/* ---- the reporter (Fabric) and the Crashlytics instance, one of each, owned by the library ---- */

static struct { bool initialized; callback_t on_initialized; } fabric;
static struct { bool started; } crashlytics;

EXPORT void *Fabric_GetInstancePtr(void) { return &fabric; }

EXPORT void Fabric_SetFabricInitializedCallback(void *self, callback_t callback)
{
    (void)self;
    fabric.on_initialized = callback;
}

EXPORT bool Fabric_GetIsInitialized(void *self) { (void)self; return fabric.initialized; }

EXPORT void *Crashlytics_GetInstancePtr(void) { return &crashlytics; }

/* The library is loaded, so the service is there. */
EXPORT bool Crashlytics_GetIsAvailable(void) { return true; }
EXPORT bool Crashlytics_GetAvailable(void *self) { (void)self; return true; }

/* Starts the reporter; once it is initialised the program's callback is called. */
EXPORT void Crashlytics_Start_Native(void)
{
    pthread_mutex_lock(&lock);
    crashlytics.started = true;
    fabric.initialized = true;
    callback_t callback = fabric.on_initialized;
    pthread_mutex_unlock(&lock);
    if (callback)
        callback();
}

EXPORT bool Crashlytics_GetEnabled(void *self) { (void)self; return crashlytics.started; }

EXPORT void Crashlytics_SetString(void *self, const char *str, const char *key)
{
    (void)self;
    pthread_mutex_lock(&lock);
    append("key %s = %s\n", TEXT(key), TEXT(str));
    pthread_mutex_unlock(&lock);
}

EXPORT void Crashlytics_SetUserIdentifier(void *self, const char *id)
{
    (void)self;
    pthread_mutex_lock(&lock);
    append("user %s\n", TEXT(id));
    pthread_mutex_unlock(&lock);
}

EXPORT void Crashlytics_LogMessage(void *self, const char *message)
{
    (void)self;
    pthread_mutex_lock(&lock);
    append("log %s\n", TEXT(message));
    pthread_mutex_unlock(&lock);
}

/* A real library crashes the process here so that the crash is reported as fatal; this one records it. */
EXPORT int Crashlytics_VoluntarilyProvokeAFatalNativeCrashFromUnhandled(void *self)
{
    (void)self;
    pthread_mutex_lock(&lock);
    append("fatal\n");
    pthread_mutex_unlock(&lock);
    return 0;
}

/* ---- stack traces: a fresh zeroed trace of the given capacity, filled frame by frame ---- */

typedef struct {
    char *klass, *method, *file;
    int line;
} frame_t;

typedef struct {
    int capacity;
    frame_t *frames;
} trace_t;

static char *copy(const char *s) { return strdup(TEXT(s)); }

EXPORT void *CrashlyticsStackTrace_Construct(int capacity)
{
    trace_t *trace = calloc(1, sizeof *trace);
    if (capacity > 0) {
        trace->frames = calloc((size_t)capacity, sizeof *trace->frames);
        trace->capacity = trace->frames ? capacity : 0;
    }
    return trace;
}

EXPORT void CrashlyticsStackTrace_SetEntry(void *self, int index, const char *klass, const char *method,
                                           const char *file, int line)
{
    trace_t *trace = self;
    if (!trace || index < 0 || index >= trace->capacity)
        return;
    frame_t *frame = &trace->frames[index];
    free(frame->klass); free(frame->method); free(frame->file);
    frame->klass = copy(klass);
    frame->method = copy(method);
    frame->file = copy(file);
    frame->line = line;
}

/* The trace as the report calls take it. */
EXPORT void *CrashlyticsStackTrace_GetPtr(void *self) { return self; }

EXPORT void Crashlytics_RecordCustomException(const char *name, const char *reason, void *trace_ptr)
{
    trace_t *trace = trace_ptr;
    pthread_mutex_lock(&lock);
    append("non-fatal %s: %s\n", TEXT(name), TEXT(reason));
    for (int i = 0; trace && i < trace->capacity; i++) {
        frame_t *frame = &trace->frames[i];
        append("\t%s\t%s\t%s\t%d\n", TEXT(frame->klass), TEXT(frame->method), TEXT(frame->file), frame->line);
    }
    pthread_mutex_unlock(&lock);
}

/* ---- the JNI bridge: keeps the program's callbacks; there is no Java side here to call them ---- */

typedef struct { void *attach_env, *detach_env, *get_class; } jni_wrapper_t;

EXPORT void *JNIWrapper_Construct(void *onAttachEnv, void *onDetachEnv, void *onGetClass)
{
    jni_wrapper_t *wrapper = calloc(1, sizeof *wrapper);
    wrapper->attach_env = onAttachEnv;
    wrapper->detach_env = onDetachEnv;
    wrapper->get_class = onGetClass;
    return wrapper;
}

/* ---- the stand-in's own: the record so far (for the tests) ---- */

static char *snapshot;

EXPORT const char *CrashlyticsStandIn_GetRecord(void)
{
    pthread_mutex_lock(&lock);
    free(snapshot);
    snapshot = strdup(record ? record : "");
    pthread_mutex_unlock(&lock);
    return snapshot;
}
