/* Stand-in for the native Firebase Dynamic Links plug-in (NativeFirebaseDynamicLinks) and the link
 * service behind it, with only the entry points that 011_IxtarexFirebaseDynamicLinks calls on Android.
 * Each _Construct hands back a fresh zeroed handle, each setter keeps its value for the link it builds.
 * - The link builder joins the values its parameter builders hand it into the long link:
 *   https://<domain>/?link=<deep link>&apn=..&afl=..&amv=..&ibi=..&ifl=..&ius=..&ipfl=..&ipbi=..&isi=..
 *   &imv=..&efr=..&ofl=..&utm_source=..&utm_medium=..&utm_campaign=..&utm_term=..&utm_content=..&at=..
 *   &ct=..&pt=..&st=..&sd=..&si=.. (each key once, values percent-encoded). Without a domain or a deep
 *   link no link is built: the long link's text is NULL and a short link build answers NULL.
 * - A short link is <domain prefix>/<suffix> (4 characters for the Short path length, 17 otherwise),
 *   its preview the same with ?d=1; the links shortened here are kept so that opening one resolves it.
 * - Opening a long or short dynamic link (FirebaseDynamicLinks_OpenURLNative) hands every manager a
 *   pending link: the deep link, the click time (ms), the Android minimum version (amv) and a unique
 *   match. A manager keeps them until ForwardPendingDynamicLinks hands them to its callback; with
 *   forceForwarding the links received afterwards are handed on as they come.
 * - There is no Java side: the JNI callbacks are kept and never called. */
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/random.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

/* ---- the values of a link, by their key in the long link ---- */

enum { K_LINK, K_APN, K_AFL, K_AMV, K_IBI, K_IFL, K_IUS, K_IPFL, K_IPBI, K_ISI, K_IMV, K_EFR, K_OFL,
       K_UTM_SOURCE, K_UTM_MEDIUM, K_UTM_CAMPAIGN, K_UTM_TERM, K_UTM_CONTENT, K_AT, K_CT, K_PT,
       K_ST, K_SD, K_SI, K_COUNT };

static const char *const key_names[K_COUNT] = {
    "link", "apn", "afl", "amv", "ibi", "ifl", "ius", "ipfl", "ipbi", "isi", "imv", "efr", "ofl",
    "utm_source", "utm_medium", "utm_campaign", "utm_term", "utm_content", "at", "ct", "pt",
    "st", "sd", "si" };

typedef struct {
    char *values[K_COUNT];
} Params;

/* What the link builder holds (its native instance): the domain and the values handed to it. */
typedef struct {
    char *domain;
    Params params;
} Components;

static char *dup_str(const char *s)
{
    return s ? strdup(s) : NULL;
}

static void replace(char **slot, const char *value)
{
    char *copy = dup_str(value);
    free(*slot);
    *slot = copy;
}

static void params_clear(Params *p)
{
    for (int k = 0; k < K_COUNT; k++)
        free(p->values[k]);
}

/* ---- text ---- */

typedef struct {
    char *text;
    size_t length, capacity;
} Buffer;

static void append(Buffer *b, const char *s, size_t n)
{
    if (b->length + n + 1 > b->capacity) {
        b->capacity = (b->length + n + 1) * 2;
        b->text = realloc(b->text, b->capacity);
    }
    memcpy(b->text + b->length, s, n);
    b->length += n;
    b->text[b->length] = 0;
}

static void append_str(Buffer *b, const char *s)
{
    append(b, s, strlen(s));
}

static void append_encoded(Buffer *b, const char *s)
{
    static const char hex[] = "0123456789ABCDEF";
    for (; *s; s++) {
        unsigned char c = (unsigned char)*s;
        if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || strchr("-_.~", c)) {
            append(b, (const char *)&c, 1);
        } else {
            char e[3] = { '%', hex[c >> 4], hex[c & 15] };
            append(b, e, 3);
        }
    }
}

static int hex_value(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    return -1;
}

/* The decoded value of key in the query of url, or NULL. */
static char *query_value(const char *url, const char *key)
{
    const char *q = strchr(url, '?');
    if (!q)
        return NULL;
    size_t keylen = strlen(key);
    for (const char *p = q + 1; *p && *p != '#';) {
        const char *end = p + strcspn(p, "&#");
        if ((size_t)(end - p) > keylen && strncmp(p, key, keylen) == 0 && p[keylen] == '=') {
            Buffer b = { 0 };
            append(&b, "", 0);
            for (const char *v = p + keylen + 1; v < end; v++) {
                if (*v == '%' && end - v >= 3 && hex_value(v[1]) >= 0 && hex_value(v[2]) >= 0) {
                    char c = (char)(hex_value(v[1]) * 16 + hex_value(v[2]));
                    append(&b, &c, 1);
                    v += 2;
                } else {
                    append(&b, *v == '+' ? " " : v, 1);
                }
            }
            return b.text;
        }
        p = *end == '&' ? end + 1 : end;
    }
    return NULL;
}

/* "https://<domain>" for a bare domain, the domain itself when it names its scheme; no trailing '/'. */
static void append_prefix(Buffer *b, const char *domain)
{
    if (!strstr(domain, "://"))
        append_str(b, "https://");
    size_t n = strlen(domain);
    while (n > 0 && domain[n - 1] == '/')
        n--;
    append(b, domain, n);
}

static char *long_link(const Components *c)
{
    if (!c->domain || !*c->domain || !c->params.values[K_LINK])
        return NULL;
    Buffer b = { 0 };
    append_prefix(&b, c->domain);
    append_str(&b, "/?");
    bool first = true;
    for (int k = 0; k < K_COUNT; k++) {
        if (!c->params.values[k])
            continue;
        if (!first)
            append_str(&b, "&");
        append_str(&b, key_names[k]);
        append_str(&b, "=");
        append_encoded(&b, c->params.values[k]);
        first = false;
    }
    return b.text;
}

/* ---- the links shortened here, so that opening a short link resolves it ---- */

typedef struct Shortened {
    char *shortLink, *longLink;
    struct Shortened *next;
} Shortened;

static Shortened *shortened;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static Shortened *find_shortened(const char *url, size_t n)
{
    for (Shortened *s = shortened; s; s = s->next)
        if (strlen(s->shortLink) == n && strncmp(s->shortLink, url, n) == 0)
            return s;
    return NULL;
}

/* ---- FirebaseDynamicLinks: the plug-in for one app ---- */

typedef struct {
    void *app;
} DynamicLinksInstance;

typedef struct {
    DynamicLinksInstance *instance;
} FirebaseDynamicLinks;

EXPORT void *FirebaseDynamicLinks_Construct(void *nativeFirebaseApp)
{
    FirebaseDynamicLinks *self = calloc(1, sizeof *self);
    self->instance = calloc(1, sizeof *self->instance);
    self->instance->app = nativeFirebaseApp;
    return self;
}

EXPORT void FirebaseDynamicLinks_Destruct(FirebaseDynamicLinks *self)
{
    free(self->instance);
    free(self);
}

EXPORT void *FirebaseDynamicLinks_GetNativeInstance(FirebaseDynamicLinks *self)
{
    return self->instance;
}

/* ---- FirebaseDynamicLinksManager: keeps the links received until they are forwarded ---- */

/* Read by PendingDynamicLinkData at offsets 0, 8, 16, 24 and 32. */
typedef struct {
    char *link;
    uint64_t clickTimestamp;
    char *minimumAppVersion;
    int32_t matchType;
    char *exceptionMessage;
} PendingDynamicLink;

typedef struct Pending {
    PendingDynamicLink data;
    struct Pending *next;
} Pending;

typedef void (*HandleDynamicLinkCallback)(void *pendingDynamicLink);

typedef struct Manager {
    HandleDynamicLinkCallback callback;
    bool forwarding;
    Pending *first, *last;
    struct Manager *next;
} Manager;

static Manager *managers;

enum { MATCH_UNIQUE = 4 };

EXPORT void *FirebaseDynamicLinksManager_Construct(void)
{
    Manager *self = calloc(1, sizeof *self);
    pthread_mutex_lock(&lock);
    self->next = managers;
    managers = self;
    pthread_mutex_unlock(&lock);
    return self;
}

EXPORT void FirebaseDynamicLinksManager_DeletePendingDynamicLink(Pending *pending)
{
    if (!pending)
        return;
    free(pending->data.link);
    free(pending->data.minimumAppVersion);
    free(pending->data.exceptionMessage);
    free(pending);
}

EXPORT void FirebaseDynamicLinksManager_Destruct(Manager *self)
{
    pthread_mutex_lock(&lock);
    for (Manager **m = &managers; *m; m = &(*m)->next)
        if (*m == self) {
            *m = self->next;
            break;
        }
    pthread_mutex_unlock(&lock);
    for (Pending *p = self->first, *next; p; p = next) {
        next = p->next;
        FirebaseDynamicLinksManager_DeletePendingDynamicLink(p);
    }
    free(self);
}

EXPORT void FirebaseDynamicLinksManager_SetHandleDynamicLinkCallback(Manager *self, HandleDynamicLinkCallback callback)
{
    pthread_mutex_lock(&lock);
    self->callback = callback;
    pthread_mutex_unlock(&lock);
}

/* Takes the kept links from a manager that has a callback (under the lock). */
static Pending *take(Manager *self)
{
    Pending *p = self->callback ? self->first : NULL;
    if (self->callback)
        self->first = self->last = NULL;
    return p;
}

/* Hands links to the callback, which owns each one (it deletes it). */
static void hand_on(HandleDynamicLinkCallback callback, Pending *p)
{
    for (Pending *next; p; p = next) {
        next = p->next;
        callback(&p->data);
    }
}

EXPORT void FirebaseDynamicLinksManager_ForwardPendingDynamicLinks(Manager *self, bool forceForwarding)
{
    pthread_mutex_lock(&lock);
    self->forwarding = forceForwarding;
    HandleDynamicLinkCallback callback = self->callback;
    Pending *p = take(self);
    pthread_mutex_unlock(&lock);
    hand_on(callback, p);
}

/* Opening a URL: a long dynamic link (with a link parameter) or a short link made here is received
 * by every manager; any other URL is not a dynamic link. */
EXPORT bool FirebaseDynamicLinks_OpenURLNative(FirebaseDynamicLinks *self, const char *urlString)
{
    if (!urlString)
        return false;
    pthread_mutex_lock(&lock);
    Shortened *s = find_shortened(urlString, strcspn(urlString, "?#"));
    char *url = strdup(s ? s->longLink : urlString);
    pthread_mutex_unlock(&lock);

    char *link = query_value(url, "link");
    if (!link) {
        free(url);
        return false;
    }
    char *amv = query_value(url, "amv");
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);

    size_t count = 0;
    pthread_mutex_lock(&lock);
    for (Manager *m = managers; m; m = m->next)
        count++;
    struct { HandleDynamicLinkCallback callback; Pending *links; } *ready = calloc(count + 1, sizeof *ready);
    size_t nready = 0;
    for (Manager *m = managers; m; m = m->next) {
        Pending *p = calloc(1, sizeof *p);
        p->data.link = strdup(link);
        p->data.clickTimestamp = (uint64_t)now.tv_sec * 1000u + (uint64_t)now.tv_nsec / 1000000u;
        p->data.minimumAppVersion = dup_str(amv);
        p->data.matchType = MATCH_UNIQUE;
        if (m->last)
            m->last->next = p;
        else
            m->first = p;
        m->last = p;
        if (m->forwarding && m->callback) {
            ready[nready].callback = m->callback;
            ready[nready++].links = take(m);
        }
    }
    pthread_mutex_unlock(&lock);
    for (size_t i = 0; i < nready; i++)
        hand_on(ready[i].callback, ready[i].links);
    free(ready);
    free(link);
    free(amv);
    free(url);
    return true;
}

/* ---- DynamicLink and ShortDynamicLink: the links built ---- */

typedef struct {
    char *url;
} Link;

typedef struct {
    Link *link;
} DynamicLink;

EXPORT void *DynamicLink_Construct(Link *nativeDynamicLink)
{
    DynamicLink *self = calloc(1, sizeof *self);
    self->link = calloc(1, sizeof *self->link);
    self->link->url = nativeDynamicLink ? dup_str(nativeDynamicLink->url) : NULL;
    return self;
}

EXPORT void DynamicLink_Destruct(DynamicLink *self)
{
    free(self->link->url);
    free(self->link);
    free(self);
}

EXPORT void *DynamicLink_GetNativeInstance(DynamicLink *self)
{
    return self->link;
}

EXPORT const char *DynamicLink_GetUriString(DynamicLink *self)
{
    return self->link->url;
}

typedef struct {
    char *shortLink, *previewLink, *warnings;
} ShortLink;

typedef struct {
    ShortLink *link;
} ShortDynamicLink;

EXPORT void *ShortDynamicLink_Construct(ShortLink *nativeShortDynamicLink)
{
    ShortDynamicLink *self = calloc(1, sizeof *self);
    self->link = calloc(1, sizeof *self->link);
    if (nativeShortDynamicLink) {
        self->link->shortLink = dup_str(nativeShortDynamicLink->shortLink);
        self->link->previewLink = dup_str(nativeShortDynamicLink->previewLink);
        self->link->warnings = dup_str(nativeShortDynamicLink->warnings);
    }
    return self;
}

EXPORT void ShortDynamicLink_Destruct(ShortDynamicLink *self)
{
    free(self->link->shortLink);
    free(self->link->previewLink);
    free(self->link->warnings);
    free(self->link);
    free(self);
}

EXPORT void *ShortDynamicLink_GetNativeInstance(ShortDynamicLink *self)
{
    return self->link;
}

EXPORT const char *ShortDynamicLink_GetShortLinkString(ShortDynamicLink *self)
{
    return self->link->shortLink;
}

EXPORT const char *ShortDynamicLink_GetPreviewLinkString(ShortDynamicLink *self)
{
    return self->link->previewLink;
}

EXPORT const char *ShortDynamicLink_GetWarnings(ShortDynamicLink *self)
{
    return self->link->warnings;
}

/* ---- DynamicLinkBuilder ---- */

typedef void (*BuildShortLinkCompleted)(const char *taskGuidString, ShortLink *nativeShortLink);

typedef struct {
    void *dynamicLinks;
    BuildShortLinkCompleted completed;
    Components components;
    Link *built;
} DynamicLinkBuilder;

EXPORT void *DynamicLinkBuilder_Construct(void *firebaseDynamicLinks, BuildShortLinkCompleted onBuildNativeShortLinkCompletedCallback)
{
    DynamicLinkBuilder *self = calloc(1, sizeof *self);
    self->dynamicLinks = firebaseDynamicLinks;
    self->completed = onBuildNativeShortLinkCompletedCallback;
    return self;
}

EXPORT void DynamicLinkBuilder_Destruct(DynamicLinkBuilder *self)
{
    free(self->components.domain);
    params_clear(&self->components.params);
    if (self->built)
        free(self->built->url);
    free(self->built);
    free(self);
}

EXPORT void *DynamicLinkBuilder_GetNativeInstance(DynamicLinkBuilder *self)
{
    return &self->components;
}

EXPORT void DynamicLinkBuilder_SetLink(DynamicLinkBuilder *self, const char *link)
{
    replace(&self->components.params.values[K_LINK], link);
}

EXPORT void DynamicLinkBuilder_SetDomain(DynamicLinkBuilder *self, const char *domain)
{
    replace(&self->components.domain, domain);
}

/* The long link; it stays the builder's until the next build. */
EXPORT Link *DynamicLinkBuilder_BuildNative(DynamicLinkBuilder *self)
{
    if (!self->built)
        self->built = calloc(1, sizeof *self->built);
    free(self->built->url);
    self->built->url = long_link(&self->components);
    return self->built;
}

static const char alphabet[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

enum { PATH_SHORT = 2 };

EXPORT void DynamicLinkBuilder_BuildNativeShortLink(DynamicLinkBuilder *self, const char *taskGuidString, int pathLength)
{
    char *longLink = long_link(&self->components);
    if (!longLink) {
        self->completed(taskGuidString, NULL);
        return;
    }
    size_t n = pathLength == PATH_SHORT ? 4 : 17;
    Buffer b = { 0 };
    append_prefix(&b, self->components.domain);
    append_str(&b, "/");
    size_t start = b.length;
    append(&b, alphabet, n);

    pthread_mutex_lock(&lock);
    do {
        unsigned char random[17];
        if (getrandom(random, n, 0) != (ssize_t)n)
            for (size_t i = 0; i < n; i++)
                random[i] = (unsigned char)rand();
        for (size_t i = 0; i < n; i++)
            b.text[start + i] = alphabet[random[i] % (sizeof alphabet - 1)];
    } while (find_shortened(b.text, b.length));
    Shortened *s = calloc(1, sizeof *s);
    s->shortLink = strdup(b.text);
    s->longLink = longLink;
    s->next = shortened;
    shortened = s;
    pthread_mutex_unlock(&lock);

    ShortLink result = { 0 };
    result.shortLink = b.text;
    Buffer preview = { 0 };
    append_str(&preview, b.text);
    append_str(&preview, "?d=1");
    result.previewLink = preview.text;
    self->completed(taskGuidString, &result);
    free(b.text);
    free(preview.text);
}

/* ---- the parameter builders: each keeps its values and hands them to a link builder ---- */

typedef struct {
    Params *params;
} ParametersBuilder;

static Params *new_params(int key, const char *value)
{
    Params *p = calloc(1, sizeof *p);
    if (key >= 0)
        replace(&p->values[key], value);
    return p;
}

EXPORT void *DynamicLinkBuilder_GetNativeAndroidBuilder(DynamicLinkBuilder *self, const char *packageName) { return new_params(K_APN, packageName); }
EXPORT void *DynamicLinkBuilder_GetNativeiOSBuilder(DynamicLinkBuilder *self, const char *bundleID) { return new_params(K_IBI, bundleID); }
EXPORT void *DynamicLinkBuilder_GetNativeGoogleAnalyticsBuilder(DynamicLinkBuilder *self) { return new_params(-1, NULL); }
EXPORT void *DynamicLinkBuilder_GetNativeiTunesConnectAnalyticsBuilder(DynamicLinkBuilder *self) { return new_params(-1, NULL); }
EXPORT void *DynamicLinkBuilder_GetNativeNavigationInfoBuilder(DynamicLinkBuilder *self) { return new_params(-1, NULL); }
EXPORT void *DynamicLinkBuilder_GetNativeSocialMetaTagBuilder(DynamicLinkBuilder *self) { return new_params(-1, NULL); }
EXPORT void *DynamicLinkBuilder_GetNativeOtherPlatformBuilder(DynamicLinkBuilder *self) { return new_params(-1, NULL); }

static ParametersBuilder *builder_construct(Params *params)
{
    ParametersBuilder *self = calloc(1, sizeof *self);
    self->params = params ? params : calloc(1, sizeof *params);
    return self;
}

static void builder_destruct(ParametersBuilder *self)
{
    params_clear(self->params);
    free(self->params);
    free(self);
}

/* Copies the values set so far into the link builder's components; unset ones leave them as they are. */
static void builder_build(ParametersBuilder *self, Components *components)
{
    for (int k = 0; k < K_COUNT; k++)
        if (self->params->values[k])
            replace(&components->params.values[k], self->params->values[k]);
}

#define PARAMETERS_BUILDER(Name) \
    EXPORT void *Name##_Construct(Params *params) { return builder_construct(params); } \
    EXPORT void Name##_Destruct(ParametersBuilder *self) { builder_destruct(self); } \
    EXPORT void Name##_BuildNative(ParametersBuilder *self, Components *nativeDynamicLinkBuilder) { builder_build(self, nativeDynamicLinkBuilder); }

#define STRING_SETTER(Name, Setter, Key) \
    EXPORT void Name##_##Setter(ParametersBuilder *self, const char *value) { replace(&self->params->values[Key], value); }

PARAMETERS_BUILDER(DynamicLinkAndroidParametersBuilder)
STRING_SETTER(DynamicLinkAndroidParametersBuilder, SetFallbackUrl, K_AFL)
EXPORT void DynamicLinkAndroidParametersBuilder_SetMinimumVersion(ParametersBuilder *self, int minimumVersion)
{
    char text[16];
    snprintf(text, sizeof text, "%d", minimumVersion);
    replace(&self->params->values[K_AMV], text);
}

PARAMETERS_BUILDER(DynamicLinkiOSParametersBuilder)
STRING_SETTER(DynamicLinkiOSParametersBuilder, SetAppStoreId, K_ISI)
STRING_SETTER(DynamicLinkiOSParametersBuilder, SetCustomScheme, K_IUS)
STRING_SETTER(DynamicLinkiOSParametersBuilder, SetFallbackUrl, K_IFL)
STRING_SETTER(DynamicLinkiOSParametersBuilder, SetIPadBundleId, K_IPBI)
STRING_SETTER(DynamicLinkiOSParametersBuilder, SetIPadFallbackUrl, K_IPFL)
STRING_SETTER(DynamicLinkiOSParametersBuilder, SetMinimumVersion, K_IMV)

PARAMETERS_BUILDER(DynamicLinkGoogleAnalyticsParametersBuilder)
STRING_SETTER(DynamicLinkGoogleAnalyticsParametersBuilder, SetCampaign, K_UTM_CAMPAIGN)
STRING_SETTER(DynamicLinkGoogleAnalyticsParametersBuilder, SetContent, K_UTM_CONTENT)
STRING_SETTER(DynamicLinkGoogleAnalyticsParametersBuilder, SetMedium, K_UTM_MEDIUM)
STRING_SETTER(DynamicLinkGoogleAnalyticsParametersBuilder, SetSource, K_UTM_SOURCE)
STRING_SETTER(DynamicLinkGoogleAnalyticsParametersBuilder, SetTerm, K_UTM_TERM)

PARAMETERS_BUILDER(DynamicLinkiTunesConnectAnalyticsParametersBuilder)
STRING_SETTER(DynamicLinkiTunesConnectAnalyticsParametersBuilder, SetAffiliateToken, K_AT)
STRING_SETTER(DynamicLinkiTunesConnectAnalyticsParametersBuilder, SetCampaignToken, K_CT)
STRING_SETTER(DynamicLinkiTunesConnectAnalyticsParametersBuilder, SetProviderToken, K_PT)

PARAMETERS_BUILDER(DynamicLinkNavigationInfoParametersBuilder)
EXPORT void DynamicLinkNavigationInfoParametersBuilder_SetForcedRedirectEnabled(ParametersBuilder *self, bool forcedRedirectEnabled)
{
    replace(&self->params->values[K_EFR], forcedRedirectEnabled ? "1" : "0");
}

PARAMETERS_BUILDER(DynamicLinkSocialMetaTagParametersBuilder)
STRING_SETTER(DynamicLinkSocialMetaTagParametersBuilder, SetDescription, K_SD)
STRING_SETTER(DynamicLinkSocialMetaTagParametersBuilder, SetImageUrl, K_SI)
STRING_SETTER(DynamicLinkSocialMetaTagParametersBuilder, SetTitle, K_ST)

PARAMETERS_BUILDER(DynamicLinkOtherPlatformParametersBuilder)
STRING_SETTER(DynamicLinkOtherPlatformParametersBuilder, SetFallbackUrl, K_OFL)

/* ---- JNIWrapper: the Java environment callbacks, kept for a Java side that is not here ---- */

typedef struct {
    void *attachEnv, *detachEnv, *getClass;
} JNIWrapper;

EXPORT void *JNIWrapper_Construct(void *onAttachEnvCallback, void *onDetachEnvCallback, void *onGetClassCallback)
{
    JNIWrapper *self = calloc(1, sizeof *self);
    self->attachEnv = onAttachEnvCallback;
    self->detachEnv = onDetachEnvCallback;
    self->getClass = onGetClassCallback;
    return self;
}

EXPORT void JNIWrapper_Destruct(JNIWrapper *self)
{
    free(self);
}
