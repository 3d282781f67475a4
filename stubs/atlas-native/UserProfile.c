/* Stand-in for the online libraries (libNativeAtlas): the native side of 009_atlas/src/atlas/UserProfile.cs.
 * The library hands a field of the user profile as its JSON text. Nothing here writes a field, so the
 * profile of this install holds none and every field reads as null. */
#include "stub.h"
#include <stdio.h>
#include <string.h>

#define NO_FIELD "null"

/* The buffer size the field's text needs, its terminating zero included. */
STUB_EXPORT int32_t ATLAS_ComputeAndGetSeshatFieldSize(const char *fieldName)
{
    return (int32_t)strlen(NO_FIELD) + 1;
}

STUB_EXPORT int32_t ATLAS_GetSeshatField(const char *fieldName, char *buffer, uint32_t size)
{
    if (buffer && size > 0)
        snprintf(buffer, size, "%s", NO_FIELD);
    return 0;
}
