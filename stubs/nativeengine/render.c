/* Stand-in for the native engine's renderer (libnativeengine): the native side of what the render
 * path calls on a frame (the post processes' materials and textures, the render targets). A material
 * or texture is a fresh zeroed handle, counted: made with one reference and freed when the last one
 * is released. A setter keeps its value where its getter reads it back, other calls return zero.
 * Nothing is drawn. */
#include "stub.h"

#include <stdio.h>

/* The references beyond the first one that a counted handle holds; the handle is freed when it is
 * released with none left. */
static void add_ref(void *self)
{
    int refs;
    stub_get(self, "refs", &refs, sizeof refs);
    refs++;
    stub_set(self, "refs", &refs, sizeof refs);
}

static void release(void *self)
{
    int refs;
    if (!self)
        return;
    stub_get(self, "refs", &refs, sizeof refs);
    if (refs == 0) {
        stub_free(self);
        return;
    }
    refs--;
    stub_set(self, "refs", &refs, sizeof refs);
}

/* ---- Material ---- */

STUB_EXPORT void *Material_CreateMaterialFromFile_private(const char *fileName)
{
    void *material = stub_new();
    stub_set_str(material, "Material.FileName", fileName);
    return material;
}

STUB_EXPORT void Material_AddRef(void *material)
{
    add_ref(material);
}

STUB_EXPORT void Material_Release(void *material)
{
    release(material);
}

/* The renderer's global parameters are the ones its shaders declare; the stand-in loads no shader,
 * so no name is known (-1). */
STUB_EXPORT int32_t Material_GetGlobalParameterId_private(const char *name)
{
    return -1;
}

/* A material's parameters are the ones its shader declares; the stand-in loads no shader, so it
 * declares none. */
STUB_EXPORT int32_t Material_GetParameterCount_private(void *material)
{
    return 0;
}

STUB_EXPORT int32_t Material_GetParameterId_private(void *material, const char *name)
{
    return -1;
}

/* A material's render states (the enums cross as int). */
STUB_PROPERTY(bool, Material, BlendEnabled_private)
STUB_PROPERTY(int32_t, Material, SourceBlend_private)
STUB_PROPERTY(int32_t, Material, DestBlend_private)
STUB_PROPERTY(int32_t, Material, BlendFunction_private)
STUB_PROPERTY(int32_t, Material, CullMode_private)
STUB_PROPERTY(bool, Material, DepthTestEnabled_private)
STUB_PROPERTY(bool, Material, DepthWriteEnabled_private)
STUB_PROPERTY(int32_t, Material, DepthFunction_private)
STUB_PROPERTY(int32_t, Material, PolygonMode_private)
STUB_PROPERTY(bool, Material, StencilTestEnabled_private)
STUB_PROPERTY(int32_t, Material, StencilFunc_private)
STUB_PROPERTY(int32_t, Material, StencilFuncRef_private)
STUB_PROPERTY(int32_t, Material, StencilFuncMask_private)
STUB_PROPERTY(int32_t, Material, StencilOpFail_private)
STUB_PROPERTY(int32_t, Material, StencilOpZFail_private)
STUB_PROPERTY(int32_t, Material, StencilOpZPass_private)
STUB_PROPERTY(int32_t, Material, StencilMask_private)

/* A global parameter code adds (the lights' arrays): numbered in the order added. */
STUB_EXPORT int32_t Material_AddGlobalParameter_private(const char *name, int32_t type, int32_t count)
{
    int32_t id;
    stub_get(NULL, "Material.GlobalParameterCount", &id, sizeof id);
    int32_t next = id + 1;
    stub_set(NULL, "Material.GlobalParameterCount", &next, sizeof next);
    return id;
}

/* A parameter's value, kept under its material (none for a global) and id, as many bytes as given. */
static void set_value(void *material, int32_t id, const void *value, size_t size)
{
    char name[48];
    snprintf(name, sizeof name, "Material.Value%d", (int)id);
    stub_set(material, name, value, size);
}

STUB_EXPORT void Material_SetValueFloatArray_private(void *material, int32_t id, const float *value, int32_t count)
{
    set_value(material, id, value, sizeof *value * (size_t)count);
}

STUB_EXPORT void Material_SetValueVector2Array_private(void *material, int32_t id, const float *value, int32_t count)
{
    set_value(material, id, value, sizeof *value * 2 * (size_t)count);
}

STUB_EXPORT void Material_SetValueVector3Array_private(void *material, int32_t id, const float *value, int32_t count)
{
    set_value(material, id, value, sizeof *value * 3 * (size_t)count);
}

/* ---- GameApplication ---- */

STUB_EXPORT bool GameApplication_IsNullDriver(void *self)
{
    return 0;
}

/* ---- Texture: a handle that keeps its name, size, pixel format and mip levels ---- */

STUB_EXPORT void *Texture_CreateGlitchTexture_private(const char *name, int32_t width, int32_t height, uint8_t format, bool mipMaps, bool onlyClientLevel0)
{
    void *texture = stub_new();
    int32_t levels = 1;
    for (int32_t size = width > height ? width : height; mipMaps && size > 1; size /= 2)
        levels++;
    stub_set_str(texture, "Texture.Name", name);
    stub_set(texture, "Texture.Width", &width, sizeof width);
    stub_set(texture, "Texture.Height", &height, sizeof height);
    stub_set(texture, "Texture.PixelFormat", &format, sizeof format);
    stub_set(texture, "Texture.LevelCount", &levels, sizeof levels);
    return texture;
}

STUB_EXPORT void Texture_Release_private(void *texture)
{
    release(texture);
}

static int32_t texture_int(void *texture, const char *name)
{
    int32_t v;
    stub_get(texture, name, &v, sizeof v);
    return v;
}

STUB_EXPORT uint8_t Texture_GetPixelFormat_private(void *texture)
{
    uint8_t format;
    stub_get(texture, "Texture.PixelFormat", &format, sizeof format);
    return format;
}

STUB_EXPORT int32_t Texture_GetLevelCount_private(void *texture)
{
    return texture_int(texture, "Texture.LevelCount");
}

/* A level is half the size of the one above it, and at least one pixel. */
STUB_EXPORT int32_t Texture_GetLevelWidth_private(void *texture, int32_t level)
{
    int32_t width = texture_int(texture, "Texture.Width") >> level;
    return width > 0 ? width : 1;
}

STUB_EXPORT int32_t Texture_GetLevelHeight_private(void *texture, int32_t level)
{
    int32_t height = texture_int(texture, "Texture.Height") >> level;
    return height > 0 ? height : 1;
}

/* The bytes of one pixel in each glitch.video.E_PIXEL_FORMAT, in the enum's order. */
static const int32_t pixelSizes[] = { 4, 4, 3, 4, 4, 3, 2, 4, 6, 8, 4, 8, 12, 16, 4, 4, 4 };

/* Rows are packed: a row holds the level's pixels and nothing more. */
STUB_EXPORT int32_t Texture_GetLevelPitch_private(void *texture, int32_t level)
{
    uint8_t format = Texture_GetPixelFormat_private(texture);
    int32_t size = format < sizeof pixelSizes / sizeof *pixelSizes ? pixelSizes[format] : 0;
    return Texture_GetLevelWidth_private(texture, level) * size;
}

STUB_EXPORT int32_t Texture_GetLevelSizeInBytes_private(void *texture, int32_t level)
{
    return Texture_GetLevelPitch_private(texture, level) * Texture_GetLevelHeight_private(texture, level);
}

/* A level's pixels are kept, as many bytes as the level holds. */
STUB_EXPORT void Texture_SetPixels_private(void *texture, int32_t level, void *data)
{
    char name[32];
    snprintf(name, sizeof name, "Texture.Pixels%d", (int)level);
    stub_set(texture, name, data, (size_t)Texture_GetLevelSizeInBytes_private(texture, level));
}

STUB_EXPORT void Texture_GenerateMipMaps_private(void *texture)
{
}

STUB_EXPORT void Texture_Bind_private(void *texture, int32_t flags)
{
}

/* ---- World ---- */

/* The scene nodes keep the transforms their objects set (boot.c), so there is nothing to bring over. */
STUB_EXPORT void World_SynchronizeTransformations_private(void *self)
{
}
