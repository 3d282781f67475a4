/* Stand-in for the native engine and renderer (libnativeengine): the native side of the calls the
 * city's buildings make on their game objects (015_IxtarexEngine/src/GameObject.cs) as they are placed
 * on the map. The stand-in's scene nodes are not nested (each object has a node of its own), so an
 * object's world transform is its local one. */
#include "stub.h"

typedef struct { float x, y, z; } EconomyVector3;

STUB_EXPORT void GameObject_SetWorldPosition_private(void *self, const EconomyVector3 *value)
{
    stub_set(self, "GameObject.LocalPosition", value, sizeof *value);
}

STUB_EXPORT void GameObject_GetWorldPosition_private(void *self, EconomyVector3 *ret)
{
    stub_get(self, "GameObject.LocalPosition", ret, sizeof *ret);
}
