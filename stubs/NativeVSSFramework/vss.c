/* Stand-in for the sound framework's native library (libNativeVSSFramework, the sound device), which is not
 * here: only the entry points that 006's VoxSoundSystemFramework calls in the running game. It plays
 * nothing. It takes the callbacks it is handed and calls none; it keeps the contexts it creates (each with its
 * global actor), the actors created in a live context, and, in order in one record, what it is handed:
 * contexts and actors made and destroyed, actions started on a live actor (each gets an event id) and
 * variables set on one. An unknown context or actor gets no actor and no event (the all-ones id).
 * VSSStandIn_GetRecord is the stand-in's own: it hands a copy of the record to the tests, since the program
 * has no call that reads it back. */
#include <stdarg.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))
#define INVALID_ID UINT64_MAX
#define TEXT(s) ((s) ? (s) : "")

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char *record, *snapshot;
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

/* ---- the callbacks into the program: taken, never called (nothing is logged, read or listened to) ---- */

typedef void (*callback_t)(void);

EXPORT bool VoxSoundSystemFramework_RegisterLogCallbacks(callback_t log)
{
    return true;
}

EXPORT bool VoxSoundSystemFramework_RegisterFileSystemCallbacks(callback_t open, callback_t close, callback_t read,
    callback_t write, callback_t seek, callback_t tell, callback_t size)
{
    return true;
}

EXPORT bool VoxSoundSystemFramework_RegisterTcpSocketCallbacks(callback_t listener_create, callback_t listener_destroy,
    callback_t listener_listen, callback_t listener_accept, callback_t client_close, callback_t client_is_connected,
    callback_t client_read, callback_t client_write)
{
    return true;
}

/* ---- contexts and actors: one table; a context's global actor is an actor of that context ---- */

typedef struct {
    uint64_t id, context; /* context is 0 for a context itself */
} object_t;

static object_t *objects;
static size_t object_count, object_size;
static uint64_t last_id;

static object_t *find(uint64_t id, bool context)
{
    for (size_t i = 0; i < object_count; i++)
        if (objects[i].id == id && (objects[i].context == 0) == context)
            return &objects[i];
    return NULL;
}

static uint64_t add(uint64_t context)
{
    if (object_count == object_size) {
        size_t size = object_size ? object_size * 2 : 64;
        object_t *grown = realloc(objects, size * sizeof *objects);
        if (!grown)
            return INVALID_ID;
        objects = grown;
        object_size = size;
    }
    objects[object_count] = (object_t){ .id = ++last_id, .context = context };
    return objects[object_count++].id;
}

static void drop(object_t *object) { *object = objects[--object_count]; }

EXPORT int VoxSoundSystemFramework_CreateContext_private(uint64_t *out_context, uint64_t *out_global_actor)
{
    pthread_mutex_lock(&lock);
    uint64_t context = add(0), actor = context == INVALID_ID ? INVALID_ID : add(context);
    if (actor == INVALID_ID && context != INVALID_ID)
        drop(find(context, true));
    if (actor != INVALID_ID)
        append("context %llu global actor %llu\n", (unsigned long long)context, (unsigned long long)actor);
    pthread_mutex_unlock(&lock);
    *out_context = actor == INVALID_ID ? INVALID_ID : context;
    *out_global_actor = actor;
    return actor == INVALID_ID ? -1 : 0;
}

/* The context goes with every actor made in it. */
EXPORT void VoxSoundSystemFramework_DestroyContext_private(uint64_t context)
{
    pthread_mutex_lock(&lock);
    object_t *object = find(context, true);
    if (object) {
        drop(object);
        for (size_t i = object_count; i-- > 0;)
            if (objects[i].context == context)
                drop(&objects[i]);
        append("context %llu destroyed\n", (unsigned long long)context);
    }
    pthread_mutex_unlock(&lock);
}

EXPORT uint64_t VoxSoundSystemFramework_CreateActor(uint64_t context)
{
    pthread_mutex_lock(&lock);
    uint64_t actor = find(context, true) ? add(context) : INVALID_ID;
    if (actor != INVALID_ID)
        append("actor %llu context %llu\n", (unsigned long long)actor, (unsigned long long)context);
    pthread_mutex_unlock(&lock);
    return actor;
}

EXPORT void VoxSoundSystemFramework_DestroyActor(uint64_t actor)
{
    pthread_mutex_lock(&lock);
    object_t *object = find(actor, false);
    if (object) {
        drop(object);
        append("actor %llu destroyed\n", (unsigned long long)actor);
    }
    pthread_mutex_unlock(&lock);
}

/* Nothing plays, so a position is kept nowhere. */
EXPORT void VoxSoundSystemFramework_SetActorPosition(uint64_t actor, float x, float y, float z)
{
}

/* ---- events: actions started and variables set on a live actor ---- */

static uint64_t last_event;

EXPORT uint64_t VoxSoundSystemFramework_StartAction(const char *action, uint64_t actor)
{
    pthread_mutex_lock(&lock);
    uint64_t event = INVALID_ID;
    if (find(actor, false)) {
        event = ++last_event;
        append("action %s actor %llu event %llu\n", TEXT(action), (unsigned long long)actor, (unsigned long long)event);
    }
    pthread_mutex_unlock(&lock);
    return event;
}

EXPORT void VoxSoundSystemFramework_SetVariable3(const char *name, float value, uint64_t actor)
{
    pthread_mutex_lock(&lock);
    if (find(actor, false))
        append("variable %s = %g actor %llu\n", TEXT(name), value, (unsigned long long)actor);
    pthread_mutex_unlock(&lock);
}

EXPORT void VoxSoundSystemFramework_SetVariable4(const char *name, const char *value, uint64_t actor)
{
    pthread_mutex_lock(&lock);
    if (find(actor, false))
        append("variable %s = %s actor %llu\n", TEXT(name), TEXT(value), (unsigned long long)actor);
    pthread_mutex_unlock(&lock);
}

EXPORT const char *VSSStandIn_GetRecord(void)
{
    pthread_mutex_lock(&lock);
    free(snapshot);
    snapshot = strdup(record ? record : "");
    pthread_mutex_unlock(&lock);
    return snapshot;
}
