/* Stand-in for the native engine and renderer (libnativeengine): the common machinery that every
 * entry point file of this folder uses. A _Construct hands back a fresh zeroed handle, a setter
 * keeps its value where its getter reads it back, other calls return zero. */
#ifndef NATIVEENGINE_STUB_H
#define NATIVEENGINE_STUB_H

#include <stdbool.h>
#include <stddef.h>
#include <stdint.h>

#define STUB_EXPORT __attribute__((visibility("default")))

/* A fresh zeroed handle; stub_free releases it and every value kept for it. */
void *stub_new(void);
void stub_free(void *self);

/* Values kept per handle (self may be NULL for the engine's global values) and name. */
void stub_set(const void *self, const char *name, const void *value, size_t size);
/* Copies the kept value into out and returns true; zeroes out and returns false if none is kept. */
bool stub_get(const void *self, const char *name, void *out, size_t size);
/* A string kept by copy; stub_get_str returns the kept copy (owned by the store) or NULL. */
void stub_set_str(const void *self, const char *name, const char *value);
const char *stub_get_str(const void *self, const char *name);

/* A setter and its getter over the store: Prefix_SetName(self, T) / T Prefix_GetName(self). */
#define STUB_PROPERTY(T, Prefix, Name) \
    STUB_EXPORT void Prefix##_Set##Name(void *self, T value) { stub_set(self, #Prefix "." #Name, &value, sizeof value); } \
    STUB_EXPORT T Prefix##_Get##Name(void *self) { T v; stub_get(self, #Prefix "." #Name, &v, sizeof v); return v; }

/* The same for an engine-wide value: Prefix_SetName(T) / T Prefix_GetName(void). */
#define STUB_GLOBAL_PROPERTY(T, Prefix, Name) \
    STUB_EXPORT void Prefix##_Set##Name(T value) { stub_set(NULL, #Prefix "." #Name, &value, sizeof value); } \
    STUB_EXPORT T Prefix##_Get##Name(void) { T v; stub_get(NULL, #Prefix "." #Name, &v, sizeof v); return v; }

#endif
