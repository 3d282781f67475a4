/* Stand-in for the native engine and renderer (libnativeengine): the handles and the store that
 * keeps what a setter is given for its getter. */
#include "stub.h"

#include <pthread.h>
#include <stdlib.h>
#include <string.h>

#define HANDLE_SIZE 256
#define BUCKETS 1024

typedef struct Entry {
    const void *self;
    char *name;
    size_t size;
    void *value;
    struct Entry *next;
} Entry;

static Entry *buckets[BUCKETS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static size_t bucket_of(const void *self, const char *name)
{
    size_t h = (size_t)(uintptr_t)self * 31u;
    for (; *name; name++)
        h = h * 131u + (unsigned char)*name;
    return h % BUCKETS;
}

static Entry *find(const void *self, const char *name, size_t bucket)
{
    for (Entry *e = buckets[bucket]; e; e = e->next)
        if (e->self == self && strcmp(e->name, name) == 0)
            return e;
    return NULL;
}

/* The handles handed out and not yet freed, so that a handle is freed once and only if it is ours. */
typedef struct Handle {
    void *self;
    struct Handle *next;
} Handle;

static Handle *handles[BUCKETS];

void *stub_new(void)
{
    Handle *h = malloc(sizeof *h);
    h->self = calloc(1, HANDLE_SIZE);
    size_t b = (uintptr_t)h->self / 16 % BUCKETS;
    pthread_mutex_lock(&lock);
    h->next = handles[b];
    handles[b] = h;
    pthread_mutex_unlock(&lock);
    return h->self;
}

void stub_free(void *self)
{
    if (!self)
        return;
    pthread_mutex_lock(&lock);
    Handle **at = &handles[(uintptr_t)self / 16 % BUCKETS];
    while (*at && (*at)->self != self)
        at = &(*at)->next;
    if (!*at) {
        pthread_mutex_unlock(&lock);
        return;
    }
    Handle *h = *at;
    *at = h->next;
    free(h);
    for (size_t i = 0; i < BUCKETS; i++) {
        Entry **link = &buckets[i];
        while (*link) {
            Entry *e = *link;
            if (e->self == self) {
                *link = e->next;
                free(e->name);
                free(e->value);
                free(e);
            } else {
                link = &e->next;
            }
        }
    }
    pthread_mutex_unlock(&lock);
    free(self);
}

void stub_set(const void *self, const char *name, const void *value, size_t size)
{
    size_t b = bucket_of(self, name);
    pthread_mutex_lock(&lock);
    Entry *e = find(self, name, b);
    if (!e) {
        e = calloc(1, sizeof *e);
        e->self = self;
        e->name = strdup(name);
        e->next = buckets[b];
        buckets[b] = e;
    }
    free(e->value);
    e->value = malloc(size ? size : 1);
    memcpy(e->value, value, size);
    e->size = size;
    pthread_mutex_unlock(&lock);
}

bool stub_get(const void *self, const char *name, void *out, size_t size)
{
    size_t b = bucket_of(self, name);
    pthread_mutex_lock(&lock);
    Entry *e = find(self, name, b);
    memset(out, 0, size);
    if (e)
        memcpy(out, e->value, e->size < size ? e->size : size);
    pthread_mutex_unlock(&lock);
    return e != NULL;
}

void stub_set_str(const void *self, const char *name, const char *value)
{
    if (value)
        stub_set(self, name, value, strlen(value) + 1);
    else
        stub_set(self, name, "", 0);
}

const char *stub_get_str(const void *self, const char *name)
{
    size_t b = bucket_of(self, name);
    pthread_mutex_lock(&lock);
    Entry *e = find(self, name, b);
    const char *value = e && e->size ? (const char *)e->value : NULL;
    pthread_mutex_unlock(&lock);
    return value;
}
