/* Stand-in for the native engine (libnativeengine): the native side of the animators
 * (015_IxtarexEngine/src/BaseAnimatorComponent.cs, AnimationBinderComponent.cs), which the menu rooms'
 * camera animation reaches. An animator is a fresh zeroed handle that keeps its uid, time, time scale,
 * loop and current clip where their getters read them back. The stand-in loads no animation file, so
 * an animator has no clip: none is found by name, and clip lengths read zero. A clip of no length ends
 * as soon as it plays: an active animation binder whose clip is set, played without looping at a time
 * scale other than zero, raises its "clipEnd" at the world's next animation update, once. */
#include "stub.h"

#include <pthread.h>
#include <stdlib.h>

typedef void (*AnimatorCallback)(void);
typedef void (*DispatchEventFunction)(int32_t uid, const char *eventName, float elapsedTime);

/* The active animation binders, which the worlds' animation update advances, and the uids whose clip
 * ended in the last update, which the flush of the animation callbacks calls back. */
typedef struct Binder {
    void *self;
    struct Binder *next;
} Binder;

static Binder *activeBinders;
static int32_t *endedUids;
static size_t endedCount;
static pthread_mutex_t bindersLock = PTHREAD_MUTEX_INITIALIZER;

static void remove_binder(void *self)
{
    pthread_mutex_lock(&bindersLock);
    Binder **at = &activeBinders;
    while (*at && (*at)->self != self)
        at = &(*at)->next;
    if (*at) {
        Binder *b = *at;
        *at = b->next;
        free(b);
    }
    pthread_mutex_unlock(&bindersLock);
}

STUB_EXPORT void *BaseAnimatorComponent_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void BaseAnimatorComponent_Destruct(void *self)
{
    remove_binder(self);
    stub_free(self);
}

STUB_EXPORT void BaseAnimatorComponent_SetUid(void *self, int32_t uid)
{
    stub_set(self, "BaseAnimatorComponent.Uid", &uid, sizeof uid);
}

/* The engine calls these back when an animator's uid is released or an animation event fires; the
 * stand-in calls the second when a clip ends (it never releases a uid). */
STUB_EXPORT void BaseAnimatorComponent_SetCallbacks(AnimatorCallback unregisterUid, AnimatorCallback dispatchEvent)
{
    stub_set(NULL, "BaseAnimatorComponent.UnregisterUid", &unregisterUid, sizeof unregisterUid);
    stub_set(NULL, "BaseAnimatorComponent.DispatchEvent", &dispatchEvent, sizeof dispatchEvent);
}

STUB_EXPORT void *AnimationBinderComponent_Construct(void)
{
    return stub_new();
}

STUB_PROPERTY(float, AnimationBinderComponent, Time)
STUB_PROPERTY(float, AnimationBinderComponent, TimeMS)
STUB_PROPERTY(float, AnimationBinderComponent, TimeScale)

STUB_EXPORT void AnimationBinderComponent_SetLoop_private(void *self, bool loop)
{
    stub_set(self, "AnimationBinderComponent.Loop", &loop, sizeof loop);
}

STUB_EXPORT bool AnimationBinderComponent_GetLoop_private(void *self)
{
    bool loop;
    stub_get(self, "AnimationBinderComponent.Loop", &loop, sizeof loop);
    return loop;
}

/* Setting the clip plays it from its start. */
STUB_EXPORT void AnimationBinderComponent_SetCurrentClip_private(void *self, int32_t clip)
{
    bool playing = true;
    stub_set(self, "AnimationBinderComponent.CurrentClip", &clip, sizeof clip);
    stub_set(self, "AnimationBinderComponent.Playing", &playing, sizeof playing);
}

STUB_EXPORT int32_t AnimationBinderComponent_GetCurrentClip_private(void *self)
{
    int32_t clip;
    stub_get(self, "AnimationBinderComponent.CurrentClip", &clip, sizeof clip);
    return clip;
}

STUB_EXPORT int32_t AnimationBinderComponent_GetClipCount(void *self)
{
    return 0;
}

STUB_EXPORT int32_t AnimationBinderComponent_GetClipIndex(void *self, const char *name)
{
    return -1;
}

STUB_EXPORT const char *AnimationBinderComponent_GetClipName(void *self, int32_t idx)
{
    return NULL;
}

STUB_EXPORT float AnimationBinderComponent_GetCurrentClipLength(void *self)
{
    return 0;
}

/* Activation binds the loaded animations to the scene nodes (there are none) and puts the binder in
 * the worlds' animation update; deactivation takes it out. */
STUB_EXPORT void AnimationBinderComponent_Activate_private(void *self)
{
    Binder *b = malloc(sizeof *b);
    remove_binder(self);
    b->self = self;
    pthread_mutex_lock(&bindersLock);
    b->next = activeBinders;
    activeBinders = b;
    pthread_mutex_unlock(&bindersLock);
}

STUB_EXPORT void AnimationBinderComponent_Deactivate_private(void *self)
{
    remove_binder(self);
}

/* A world's animation update: each active binder playing a clip without looping, at a time scale other
 * than zero, reaches the end of its clip (of no length), which ends its play. */
STUB_EXPORT void World_UpdateAnimations_private(void *self, double dt)
{
    pthread_mutex_lock(&bindersLock);
    for (Binder *b = activeBinders; b; b = b->next) {
        bool playing, loop;
        float timeScale;
        stub_get(b->self, "AnimationBinderComponent.Playing", &playing, sizeof playing);
        stub_get(b->self, "AnimationBinderComponent.Loop", &loop, sizeof loop);
        stub_get(b->self, "AnimationBinderComponent.TimeScale", &timeScale, sizeof timeScale);
        if (playing && !loop && timeScale != 0) {
            playing = false;
            stub_set(b->self, "AnimationBinderComponent.Playing", &playing, sizeof playing);
            endedUids = realloc(endedUids, (endedCount + 1) * sizeof *endedUids);
            stub_get(b->self, "BaseAnimatorComponent.Uid", &endedUids[endedCount++], sizeof *endedUids);
        }
    }
    pthread_mutex_unlock(&bindersLock);
}

/* The events of the update are called back after it, with the time in the clip (none). */
STUB_EXPORT void World_FlushAnimationCallbacks_private(void *self)
{
    DispatchEventFunction dispatch;
    pthread_mutex_lock(&bindersLock);
    int32_t *uids = endedUids;
    size_t count = endedCount;
    endedUids = NULL;
    endedCount = 0;
    pthread_mutex_unlock(&bindersLock);
    stub_get(NULL, "BaseAnimatorComponent.DispatchEvent", &dispatch, sizeof dispatch);
    for (size_t i = 0; i < count && dispatch; i++)
        dispatch(uids[i], "clipEnd", 0);
    free(uids);
}

/* An embedded animator (the animator of an effect or a model) keeps the same settings; with no
 * animation loaded it has no clip either. */
STUB_EXPORT void *EmbeddedAnimatorComponent_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void EmbeddedAnimatorComponent_BindTo_private(void *self, void *gameObject, void *animatorSet)
{
}

STUB_PROPERTY(float, EmbeddedAnimatorComponent, Time)
STUB_PROPERTY(float, EmbeddedAnimatorComponent, TimeMS)
STUB_PROPERTY(float, EmbeddedAnimatorComponent, TimeScale)
STUB_PROPERTY(bool, EmbeddedAnimatorComponent, Loop)
STUB_PROPERTY(int32_t, EmbeddedAnimatorComponent, InterpolationMode)

STUB_EXPORT void EmbeddedAnimatorComponent_SetCurrentClip_private(void *self, int32_t clip)
{
    stub_set(self, "EmbeddedAnimatorComponent.CurrentClip", &clip, sizeof clip);
}

STUB_EXPORT int32_t EmbeddedAnimatorComponent_GetCurrentClip_private(void *self)
{
    int32_t clip;
    stub_get(self, "EmbeddedAnimatorComponent.CurrentClip", &clip, sizeof clip);
    return clip;
}

STUB_EXPORT int32_t EmbeddedAnimatorComponent_GetClipCount(void *self)
{
    return 0;
}

STUB_EXPORT int32_t EmbeddedAnimatorComponent_GetClipIndex(void *self, const char *name)
{
    return -1;
}

STUB_EXPORT const char *EmbeddedAnimatorComponent_GetClipName(void *self, int32_t idx)
{
    return NULL;
}

STUB_EXPORT float EmbeddedAnimatorComponent_GetCurrentClipLength(void *self)
{
    return 0;
}

STUB_EXPORT float EmbeddedAnimatorComponent_GetClipLength(void *self, int32_t clip)
{
    return 0;
}

STUB_EXPORT void EmbeddedAnimatorComponent_Activate_private(void *self)
{
}

STUB_EXPORT void EmbeddedAnimatorComponent_Deactivate_private(void *self)
{
}

STUB_PROPERTY(float, EmbeddedAnimatorComponent, TransitionLength)

/* With no clip there is nothing to advance or blend. */
STUB_EXPORT void EmbeddedAnimatorComponent_FakeUpdate(void *self, float deltaTime)
{
}

STUB_EXPORT void EmbeddedAnimatorComponent_UpdateBlending(void *self, float deltaTimeMs)
{
}

STUB_EXPORT bool EmbeddedAnimatorComponent_HasAnimationTrackOfType(void *self, int32_t type)
{
    return false;
}

STUB_EXPORT float EmbeddedAnimatorComponent_GetClipStartTime(void *self, int32_t idx)
{
    return 0;
}

STUB_EXPORT float EmbeddedAnimatorComponent_GetClipEndTime(void *self, int32_t idx)
{
    return 0;
}

STUB_EXPORT float EmbeddedAnimatorComponent_GetTimeMSMin(void *self)
{
    return 0;
}

/* An animation binder turns a plain object into a collada root by binding it to the scene of the
 * dummy model (AnimationBinderComponent.ConvertToColladaRootNode). The stand-in loads no model file:
 * a scene is one empty node. An object bound to it takes the node and its user data in place of its
 * own (freeing them with itself); a scene released unbound is freed. */
STUB_EXPORT void *ColladaDatabase_ConstructScene_private(const char *fileName, void *world, void *factory)
{
    return stub_new();
}

STUB_EXPORT void ColladaDatabase_ReleaseScene_private(void *scene)
{
    bool bound = false;
    stub_get(scene, "SceneNode.Bound", &bound, sizeof bound);
    if (!bound)
        stub_free(scene);
}

STUB_EXPORT void GameObject_BindToExistingSceneNode_private(void *self, void *sceneNode, bool keepChildren)
{
    void *node = NULL, *userData = NULL;
    bool bound = true;
    stub_get(self, "GameObject.SceneNode", &node, sizeof node);
    stub_get(self, "GameObject.OwnSceneNodeUserData", &userData, sizeof userData);
    stub_free(userData);
    stub_free(node);
    userData = stub_new();
    stub_set(sceneNode, "SceneNode.Bound", &bound, sizeof bound);
    stub_set(self, "GameObject.SceneNode", &sceneNode, sizeof sceneNode);
    stub_set(self, "GameObject.SceneNodeUserData", &userData, sizeof userData);
    stub_set(self, "GameObject.OwnSceneNodeUserData", &userData, sizeof userData);
}

/* The id an animation addresses an object's node by (the binder sets each one from its name). */
STUB_EXPORT void GameObject_SetNodeId_private(void *self, const char *uid)
{
    stub_set_str(self, "GameObject.NodeId", uid);
}

STUB_EXPORT const char *GameObject_GetNodeId_private(void *self)
{
    return stub_get_str(self, "GameObject.NodeId");
}
