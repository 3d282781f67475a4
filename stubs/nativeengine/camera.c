/* Stand-in for the native engine and renderer (libnativeengine): the native side of the camera
 * component (015_IxtarexEngine/src/CameraComponent.cs; its _Construct is in racing.c). A setter keeps
 * its value where its getter reads it back; a world point is projected to the screen as the component's
 * own ScreenRatioToWorld casts a screen point back (orthogonal or perspective, from the camera object's
 * position and rotation: as in scene.c, the stand-in's scene nodes are not nested); the matrices and
 * vectors the renderer would work out are zero, as are the other calls. Nothing is drawn. */
#include "stub.h"

#include <math.h>
#include <string.h>

typedef struct { float x, y; } CameraVector2;
typedef struct { float x, y, z; } CameraVector3;
typedef struct { float r, g, b, a; } CameraColor;
typedef struct { float m[16]; } CameraMatrix4;

/* CameraComponent.FOVModeType and CameraTransformBit cross by value as int. */
STUB_PROPERTY(float, CameraComponent, Near_private)
STUB_PROPERTY(float, CameraComponent, Far_private)
STUB_PROPERTY(float, CameraComponent, AspectRatio)
STUB_PROPERTY(int32_t, CameraComponent, FOVMode)
STUB_PROPERTY(float, CameraComponent, FOV_private)
STUB_PROPERTY(bool, CameraComponent, IsOrthogonal)
STUB_PROPERTY(float, CameraComponent, Magnification_private)

/* Struct values cross by pointer: the setter reads from value, the getter writes to ret. */
#define CAMERA_STRUCT_PROPERTY(T, Name) \
    STUB_EXPORT void CameraComponent_Set##Name(void *self, const T *value) { stub_set(self, "CameraComponent." #Name, value, sizeof *value); } \
    STUB_EXPORT void CameraComponent_Get##Name(void *self, T *ret) { stub_get(self, "CameraComponent." #Name, ret, sizeof *ret); }

CAMERA_STRUCT_PROPERTY(CameraColor, ClearColor)
CAMERA_STRUCT_PROPERTY(CameraVector2, ProjectionOffset_private)

/* The renderer's camera is the component's own scene node. */
STUB_EXPORT void *CameraComponent_GetRenderCameraSceneNode_private(void *self)
{
    void *node;
    stub_get(self, "SceneNodeComponent.SceneNode", &node, sizeof node);
    return node;
}

STUB_EXPORT void CameraComponent_OnBeforeRender_private(void *self)
{
}

STUB_EXPORT void CameraComponent_ApplyTransform(void *self, int32_t transformBits)
{
}

STUB_EXPORT void CameraComponent_ApplyTransform_private(void *self, int32_t transformBits, void *state)
{
}

/* ---- What the renderer works out: zero ---- */

#define CAMERA_ZERO(T, Name) \
    STUB_EXPORT void CameraComponent_Get##Name(void *self, T *ret) { memset(ret, 0, sizeof *ret); }

CAMERA_ZERO(CameraMatrix4, Projection)
CAMERA_ZERO(CameraMatrix4, View)
CAMERA_ZERO(CameraMatrix4, ViewProjection)
CAMERA_ZERO(CameraMatrix4, ViewProjectionInverse)
CAMERA_ZERO(CameraMatrix4, ProjectionInverse)
CAMERA_ZERO(CameraVector3, RightVector)
CAMERA_ZERO(CameraVector3, UpVector)
CAMERA_ZERO(CameraVector3, FrontVector)

/* The point in the camera's space: moved by the camera object's position and turned back by its
 * rotation (the conjugate's: v + 2w(u x v) + u x 2(u x v) with u negated). */
static CameraVector3 camera_space(void *self, const CameraVector3 *p)
{
    void *owner;
    CameraVector3 position;
    float q[4];
    stub_get(self, "SceneNodeComponent.Owner", &owner, sizeof owner);
    stub_get(owner, "GameObject.LocalPosition", &position, sizeof position);
    stub_get(owner, "GameObject.LocalRotation", q, sizeof q);
    float ux = -q[0], uy = -q[1], uz = -q[2], w = q[3];
    float vx = p->x - position.x, vy = p->y - position.y, vz = p->z - position.z;
    float tx = 2 * (uy * vz - uz * vy), ty = 2 * (uz * vx - ux * vz), tz = 2 * (ux * vy - uy * vx);
    CameraVector3 v = { vx + w * tx + (uy * tz - uz * ty), vy + w * ty + (uz * tx - ux * tz), vz + w * tz + (ux * ty - uy * tx) };
    return v;
}

/* The point's ratio of the screen, (0, 0) its top left and (1, 1) its bottom right: an orthogonal
 * camera sees Magnification units above and below its centre and AspectRatio times that to each side;
 * a perspective one sees the tangent of half its field of view (FOV, of the axis FOVMode names) per
 * unit of depth, along its front (-Z). */
STUB_EXPORT void CameraComponent_WorldToScreenRatio(void *self, const CameraVector3 *worldPosition, CameraVector2 *ret)
{
    CameraVector3 v = camera_space(self, worldPosition);
    float aspect = CameraComponent_GetAspectRatio(self);
    if (CameraComponent_GetIsOrthogonal(self)) {
        float magnification = CameraComponent_GetMagnification_private(self);
        ret->x = v.x / (2 * aspect * magnification) + 0.5f;
        ret->y = 0.5f - v.y / (2 * magnification);
    } else {
        float t = tanf(CameraComponent_GetFOV_private(self) / 2);
        float tanX = CameraComponent_GetFOVMode(self) == 0 ? t : t * aspect, tanY = tanX / aspect;
        ret->x = (v.x / -v.z / tanX + 1) / 2;
        ret->y = (1 - v.y / -v.z / tanY) / 2;
    }
}

STUB_EXPORT void CameraComponent_WorldToScreen(void *self, const CameraVector3 *worldPosition, const CameraVector2 *screenSize, CameraVector2 *ret)
{
    CameraComponent_WorldToScreenRatio(self, worldPosition, ret);
    ret->x *= screenSize->x;
    ret->y *= screenSize->y;
}

STUB_EXPORT void CameraComponent_WorldToView(void *self, const CameraVector3 *worldPosition, CameraVector3 *ret)
{
    memset(ret, 0, sizeof *ret);
}

/* The caller's buffer is left as it is: no point is on screen. */
STUB_EXPORT bool CameraComponent_WorldToScreen0(void *self, const CameraVector3 *worldPosition, const CameraVector2 *screenSize, void *screenPos)
{
    return false;
}

STUB_EXPORT bool CameraComponent_WorldToScreenRatio0(void *self, const CameraVector3 *worldPosition, CameraVector3 *screenPos)
{
    memset(screenPos, 0, sizeof *screenPos);
    return false;
}

STUB_EXPORT void CameraComponent_WorldToScreenRatio1(void *self, const CameraVector3 *worldPosition, const CameraVector2 *screenDisplacement, CameraVector2 *ret)
{
    memset(ret, 0, sizeof *ret);
}

/* The frustum's eight corners, read by the caller as eight Vector3 values: all at zero. */
STUB_EXPORT const CameraVector3 *CameraComponent_GetFrustumCoord_private(void *self)
{
    static const CameraVector3 corners[8];
    return corners;
}
