/* Stand-in for the native engine (libnativeengine): a world point brought into an object's space
 * (015_IxtarexEngine/src/GameObject.cs, WorldToObject; the garage's animation places its cars so). As
 * in economy.c and scene.c, the stand-in's scene nodes are not nested, so an object's world transform
 * is its local one: the point is moved by the object's position, turned back by its rotation and
 * divided by its scale. */
#include "stub.h"

typedef struct { float x, y, z; } TransformVector3;
typedef struct { float x, y, z, w; } TransformQuaternion;

static TransformVector3 cross(TransformVector3 a, TransformVector3 b)
{
    TransformVector3 c = { a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x };
    return c;
}

STUB_EXPORT void GameObject_WorldToObject(void *self, const TransformVector3 *vector3, TransformVector3 *ret)
{
    TransformVector3 position, scale;
    TransformQuaternion q;
    stub_get(self, "GameObject.LocalPosition", &position, sizeof position);
    stub_get(self, "GameObject.LocalRotation", &q, sizeof q);
    stub_get(self, "GameObject.LocalScale", &scale, sizeof scale);
    TransformVector3 v = { vector3->x - position.x, vector3->y - position.y, vector3->z - position.z };
    /* The inverse rotation is the conjugate's: v + 2w(u x v) + u x 2(u x v) with u negated. */
    TransformVector3 u = { -q.x, -q.y, -q.z };
    TransformVector3 t = cross(u, v);
    t.x *= 2, t.y *= 2, t.z *= 2;
    TransformVector3 ut = cross(u, t);
    ret->x = (v.x + t.x * q.w + ut.x) / (scale.x != 0 ? scale.x : 1);
    ret->y = (v.y + t.y * q.w + ut.y) / (scale.y != 0 ? scale.y : 1);
    ret->z = (v.z + t.z * q.w + ut.z) / (scale.z != 0 ? scale.z : 1);
}
