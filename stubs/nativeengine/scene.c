/* Stand-in for the native engine (libnativeengine): the native side of what the base level's camera
 * reaches on its objects' scene nodes once the level plays (015_IxtarexEngine/src/GameObject.cs). As in
 * economy.c and racing.c, the stand-in's scene nodes are not nested, so an object's world rotation is
 * its local one. Nothing is drawn. */
#include "stub.h"

typedef struct { float x, y, z; } SceneVector3;
typedef struct { float x, y, z, w; } SceneQuaternion;

static SceneVector3 cross(SceneVector3 a, SceneVector3 b)
{
    SceneVector3 c = { a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x };
    return c;
}

/* A direction in the object's space turned by its rotation: v + 2w(u x v) + u x 2(u x v). */
STUB_EXPORT void GameObject_RotateObjectToWorld(void *self, const SceneVector3 *vector3, SceneVector3 *ret)
{
    SceneQuaternion q;
    stub_get(self, "GameObject.LocalRotation", &q, sizeof q);
    SceneVector3 u = { q.x, q.y, q.z }, v = *vector3;
    SceneVector3 t = cross(u, v);
    t.x *= 2, t.y *= 2, t.z *= 2;
    SceneVector3 ut = cross(u, t);
    ret->x = v.x + t.x * q.w + ut.x;
    ret->y = v.y + t.y * q.w + ut.y;
    ret->z = v.z + t.z * q.w + ut.z;
}

/* A world point in an object's space, where an object placed under a parent gets its local position
 * from: the stand-in's nodes are not nested, so an object's local position is its world one and the
 * point is unchanged. */
STUB_EXPORT void GameObject_WorldToObject(void *self, const SceneVector3 *vector3, SceneVector3 *ret)
{
    *ret = *vector3;
}
