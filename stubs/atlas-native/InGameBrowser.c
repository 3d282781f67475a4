/* Stand-in for the online libraries (libNativeAtlas): the native side of 009_atlas/src/atlas/InGameBrowser.cs
 * (the legal pages, customer care, the forum, the store's review page) and of the game language the bridge
 * is told (Bridge.SetGameLanguage). The phone's in-game browser shows these pages; here each page asked for
 * is kept, in order, for the host to read (NativeAtlasStandIn_ShownPages: the pages' names separated by
 * spaces). */
#include "stub.h"
#include <string.h>

#define RESPONSE_SUCCESS 0

static char shownPages[1024];
static char gameLanguage[16];

static int32_t show(const char *page)
{
    size_t used = strlen(shownPages);
    if (used + strlen(page) + 2 < sizeof shownPages) {
        if (used)
            strcat(shownPages, " ");
        strcat(shownPages, page);
    }
    return RESPONSE_SUCCESS;
}

STUB_EXPORT int32_t ATLAS_ShowPrivacyPolicy(void) { return show("privacy_policy"); }
STUB_EXPORT int32_t ATLAS_ShowEULA(void) { return show("eula"); }
STUB_EXPORT int32_t ATLAS_ShowTermsOfUse(void) { return show("terms_of_use"); }
STUB_EXPORT int32_t ATLAS_ShowCustomerCare(void) { return show("customer_care"); }
STUB_EXPORT int32_t ATLAS_ShowForum(void) { return show("forum"); }
STUB_EXPORT int32_t ATLAS_ShowGameReview(bool useExternalBrowser) { return show("game_review"); }

STUB_EXPORT int32_t ATLAS_SetGameLanguage(const char *isoCode)
{
    strncpy(gameLanguage, isoCode ? isoCode : "", sizeof gameLanguage - 1);
    return RESPONSE_SUCCESS;
}

STUB_EXPORT const char *NativeAtlasStandIn_ShownPages(void) { return shownPages; }
