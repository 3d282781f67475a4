/* Stand-in for the native engine and renderer (libnativeengine): the native side of what a race's
 * set-up calls on its objects (015_IxtarexEngine/src: the race's game objects, their scene nodes'
 * render layers, the race camera). As in economy.c, the stand-in's scene nodes are not nested, so an
 * object's world rotation is its local one. It keeps no render layers (SceneNodeUserData_GetLayerCount
 * answers none): clearing them does nothing and a layer is not added. A camera is a fresh zeroed
 * handle; nothing is drawn. */
#include "stub.h"

typedef struct { float x, y, z, w; } RacingQuaternion;

STUB_EXPORT void GameObject_SetWorldRotation_private(void *self, const RacingQuaternion *value)
{
    stub_set(self, "GameObject.LocalRotation", value, sizeof *value);
}

STUB_EXPORT void GameObject_GetWorldRotation_private(void *self, RacingQuaternion *ret)
{
    stub_get(self, "GameObject.LocalRotation", ret, sizeof *ret);
}

STUB_EXPORT void SceneNodeUserData_ClearLayers(void *self)
{
}

STUB_EXPORT bool SceneNodeUserData_AddLayer(void *self, int32_t layer)
{
    return false;
}

STUB_EXPORT void *CameraComponent_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void SceneNodeComponent_Destruct(void *self)
{
    void *node, *userData;
    stub_get(self, "SceneNodeComponent.SceneNode", &node, sizeof node);
    stub_get(self, "SceneNodeComponent.UserData", &userData, sizeof userData);
    stub_free(userData);
    stub_free(node);
    stub_free(self);
}

STUB_EXPORT void SceneNodeComponent_SetOwner_private(void *self, void *gameObjectOwner)
{
    stub_set(self, "SceneNodeComponent.Owner", &gameObjectOwner, sizeof gameObjectOwner);
}

/* A scene node component gets a scene node and its user data of its own, freed with it. */
STUB_EXPORT void SceneNodeComponent_BindToNewSceneNode_private(void *self, void *gameObject)
{
    void *node = stub_new(), *userData = stub_new();
    stub_set(self, "SceneNodeComponent.SceneNode", &node, sizeof node);
    stub_set(self, "SceneNodeComponent.UserData", &userData, sizeof userData);
}

STUB_EXPORT void *SceneNodeComponent_GetUserData_private(void *self)
{
    void *userData;
    stub_get(self, "SceneNodeComponent.UserData", &userData, sizeof userData);
    return userData;
}

STUB_EXPORT void *SceneNodeComponent_GetSceneNode_private(void *self)
{
    void *node;
    stub_get(self, "SceneNodeComponent.SceneNode", &node, sizeof node);
    return node;
}

/* Nothing is drawn: a node's activation and its render proxy change nothing. */
STUB_EXPORT void SceneNodeComponent_Activate_private(void *self)
{
}

STUB_EXPORT void SceneNodeComponent_Deactivate_private(void *self)
{
}

STUB_EXPORT void SceneNodeComponent_SetupRenderProxy_private(void *self)
{
}

/* The world renders through its active camera: kept, nothing is drawn. */
STUB_EXPORT void World_SetActiveCamera_private(void *self, void *camera)
{
    stub_set(self, "World.ActiveCamera", &camera, sizeof camera);
}

STUB_EXPORT void World_SetupCamera(void *self)
{
}
