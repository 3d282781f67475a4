/* Stand-in for the native engine's renderer (libnativeengine): the native side of what the render
 * path calls on a frame (the post processes' materials and textures, the render targets) and of the
 * materials loaded from the game data's effect files. A material or texture is a fresh zeroed handle,
 * counted: made with one reference and freed when the last one is released. A setter keeps its value
 * where its getter reads it back, other calls return zero. Nothing is drawn. */
#include "stub.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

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

void *TalrolinStream_private_Construct(const char *relativePath, int location, int mode);
void TalrolinStream_private_Destruct(void *self);
int TalrolinStream_private_GetLength(void *self);
int TalrolinStream_private_Read(void *self, void *buffer, int offset, int count);

/* The value types of glitch.video.E_SHADER_PARAMETER_VALUE_TYPE that come first, in the enum's order,
 * by their names in a shader. */
static const char *const valueTypes[] = { "int", "float", "vec2", "vec3", "vec4", "mat4" };

static void parameter_key(char *key, size_t size, const char *what, int32_t id)
{
    snprintf(key, size, "Material.Parameter%s%d", what, (int)id);
}

/* A material declares the parameters its effect file in the game data lists, one a line as a shader
 * declares them (`vec4 MainColor`), numbered in the file's order; a file the data lacks declares none. */
STUB_EXPORT void *Material_CreateMaterialFromFile_private(const char *fileName)
{
    void *material = stub_new();
    void *stream = TalrolinStream_private_Construct(fileName, 0, 0);
    int length = TalrolinStream_private_GetLength(stream);
    char *text = calloc(1, (size_t)length + 1), *rest;
    char type[16], name[128], key[48];
    int32_t count = 0;
    TalrolinStream_private_Read(stream, text, 0, length);
    TalrolinStream_private_Destruct(stream);
    for (char *line = strtok_r(text, "\r\n", &rest); line; line = strtok_r(NULL, "\r\n", &rest)) {
        if (sscanf(line, "%15s %127s", type, name) != 2)
            continue;
        for (int32_t t = 0; t < (int32_t)(sizeof valueTypes / sizeof *valueTypes); t++) {
            if (strcmp(type, valueTypes[t]) == 0) {
                parameter_key(key, sizeof key, "Name", count);
                stub_set_str(material, key, name);
                parameter_key(key, sizeof key, "Type", count);
                stub_set(material, key, &t, sizeof t);
                count++;
            }
        }
    }
    free(text);
    stub_set_str(material, "Material.FileName", fileName);
    stub_set(material, "Material.ParameterCount", &count, sizeof count);
    return material;
}

/* No model names a material made here. */
STUB_EXPORT const char *Material_GetName_private(void *material)
{
    return NULL;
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

/* A material's parameters are the ones its effect file declares (none for a material made otherwise). */
STUB_EXPORT int32_t Material_GetParameterCount_private(void *material)
{
    int32_t count;
    stub_get(material, "Material.ParameterCount", &count, sizeof count);
    return count;
}

STUB_EXPORT int32_t Material_GetParameterId_private(void *material, const char *name)
{
    char key[48];
    for (int32_t id = 0; id < Material_GetParameterCount_private(material); id++) {
        parameter_key(key, sizeof key, "Name", id);
        if (strcmp(stub_get_str(material, key), name) == 0)
            return id;
    }
    return -1;
}

STUB_EXPORT int32_t Material_GetValueType_private(void *material, int32_t id)
{
    char key[48];
    int32_t type;
    parameter_key(key, sizeof key, "Type", id);
    stub_get(material, key, &type, sizeof type);
    return type;
}

/* A declared parameter is one value, not an array. */
STUB_EXPORT int32_t Material_GetSizeArray_private(void *material, int32_t id)
{
    return 1;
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

typedef struct { float x, y, z, w; } MaterialVector4;

STUB_EXPORT void Material_SetValueVector4_private(void *material, int32_t id, MaterialVector4 value)
{
    set_value(material, id, &value, sizeof value);
}

STUB_EXPORT MaterialVector4 Material_GetValueVector4_private(void *material, int32_t id)
{
    char name[48];
    MaterialVector4 value;
    snprintf(name, sizeof name, "Material.Value%d", (int)id);
    stub_get(material, name, &value, sizeof value);
    return value;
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
