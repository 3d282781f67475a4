/* Stand-in for the online libraries (libNativeAtlas): the native side of 009_atlas/src/atlas/Compliancy.cs.
 * The restrictions come from the library's compliance server, which is not here: a request fails at
 * once with the server's error and no answer is called back. */
#include "stub.h"

/* atlas.Compliancy.CompliancyErrors.JANUS_SERVER_ERROR */
#define JANUS_SERVER_ERROR 3

STUB_EXPORT int32_t ATLAS_CompliancyRequestRestrictions(int32_t age, int32_t gender, const char *country, void *cb)
{
    return JANUS_SERVER_ERROR;
}
