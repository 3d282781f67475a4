/* Stand-in for the native engine (libnativeengine): the native side of a light component
 * (015_IxtarexEngine/src/LightComponent.cs), as the light manager that meshes require makes its
 * default lights. A _Construct hands back a fresh zeroed handle, a setter keeps its value where its
 * getter reads it back. Nothing is lit. */
#include "stub.h"

typedef struct { float r, g, b, a; } LightColor;

STUB_EXPORT void *LightComponent_Construct(void)
{
    return stub_new();
}

/* LightComponent.LightType crosses by value as int. */
STUB_EXPORT void LightComponent_SetLightType_private(void *self, int32_t lightType)
{
    stub_set(self, "LightComponent.LightType", &lightType, sizeof lightType);
}

STUB_EXPORT int32_t LightComponent_GetLightType(void *self)
{
    int32_t v;
    stub_get(self, "LightComponent.LightType", &v, sizeof v);
    return v;
}

STUB_EXPORT void LightComponent_SetLightColor(void *self, const LightColor *color)
{
    stub_set(self, "LightComponent.LightColor", color, sizeof *color);
}

STUB_EXPORT void LightComponent_GetLightColor(void *self, LightColor *ret)
{
    stub_get(self, "LightComponent.LightColor", ret, sizeof *ret);
}

STUB_PROPERTY(float, LightComponent, LightRadius)
STUB_PROPERTY(float, LightComponent, LightIntensity)
STUB_PROPERTY(float, LightComponent, RadiosityMultiplier)
