/* Stand-in for the phone's notification system (libnativeengine): the native side of 015's
 * NativeNotificationSystem (the one system of the phone) and NativeNotificationComponent. The local
 * notifications the game schedules are kept until they are cancelled (by type), each with its type,
 * message and the time it is due (seconds since 1970, UTC); the host reads them
 * (NativeEngineStandIn_ScheduledNotifications: one line each, "type due message"). No push service is here:
 * registering for remote notifications gets no device token, and no notification arrives or launched the
 * game. The phone shows no badge on the game's icon. */
#include "stub.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAX_SCHEDULED 64

typedef struct {
    char *type;
    char *message;
    long long due;
} Scheduled;

static Scheduled scheduled[MAX_SCHEDULED];
static int scheduledCount;
static void *notificationSystem;

/* ---- NativeNotificationComponent ---- */

STUB_EXPORT void *NativeNotificationComponent_Construct(int instanceId, void *deviceTokenReceived,
                                                        void *notificationReceived, void *alertWasDismissed)
{
    return stub_new();
}

STUB_EXPORT void NativeNotificationComponent_Destruct(void *self)
{
    stub_free(self);
}

/* ---- NativeNotificationSystem ---- */

STUB_EXPORT void *NativeNotificationSystem_GetInstancePtr(void)
{
    if (!notificationSystem)
        notificationSystem = stub_new();
    return notificationSystem;
}

/* Nothing arrives to call them back with. */
STUB_EXPORT void NativeNotificationSystem_SetDeviceTokenReceivedCallback(void *self, void *callback)
{
}

STUB_EXPORT void NativeNotificationSystem_SetNotificationReceivedCallback(void *self, void *callback)
{
}

STUB_EXPORT void NativeNotificationSystem_SetAlertWasDismissedCallback(void *self, void *callback)
{
}

STUB_EXPORT const char *NativeNotificationSystem_GetDeviceToken(void *self)
{
    return NULL;
}

STUB_EXPORT void NativeNotificationSystem_RegisterForRemoteNotifications(void *self)
{
}

STUB_EXPORT long long NativeNotificationSystem_GetLaunchNotificationCount(void *self)
{
    return 0;
}

/* NotificationKeyFormat.None: keys are kept as they are given. */
STUB_EXPORT int NativeNotificationSystem_GetKeyFormat(void *self)
{
    return 0;
}

STUB_EXPORT bool NativeNotificationSystem_IsNotificationIconBadgeAvailable(void *self)
{
    return false;
}

STUB_EXPORT void NativeNotificationSystem_ScheduleLocalNotification(void *self, int delaySeconds, const char *type,
                                                                    const char *message, const char *action,
                                                                    int iconBadgeNumber, const char *soundFileName,
                                                                    const char *userData)
{
    if (scheduledCount == MAX_SCHEDULED)
        return;
    Scheduled *entry = &scheduled[scheduledCount++];
    entry->type = strdup(type ? type : "");
    entry->message = strdup(message ? message : "");
    entry->due = (long long)time(NULL) + delaySeconds;
}

STUB_EXPORT void NativeNotificationSystem_CancelLocalNotification(void *self, const char *type)
{
    for (int i = 0; i < scheduledCount;) {
        if (type && strcmp(scheduled[i].type, type) == 0) {
            free(scheduled[i].type);
            free(scheduled[i].message);
            scheduled[i] = scheduled[--scheduledCount];
        } else {
            i++;
        }
    }
}

/* The host's side: the notifications scheduled and not cancelled, one line each. */
STUB_EXPORT const char *NativeEngineStandIn_ScheduledNotifications(void)
{
    static char lines[MAX_SCHEDULED * 256];
    lines[0] = 0;
    for (int i = 0; i < scheduledCount; i++) {
        size_t used = strlen(lines);
        snprintf(lines + used, sizeof lines - used, "%s %lld %s\n", scheduled[i].type, scheduled[i].due,
                 scheduled[i].message);
    }
    return lines;
}
