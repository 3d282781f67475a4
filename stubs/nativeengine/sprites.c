/* Stand-in for the native engine's renderer (libnativeengine): the native side of what the 2D sprite
 * manager (SpriteAdvancedManager) and the menu rooms that switch it call, on textures, materials and
 * their global parameters. Handles are counted as in render.c; nothing is drawn. */
#include "stub.h"

#include <stdio.h>

/* The sRGB formats of glitch.video.E_PIXEL_FORMAT: RGBA8_SRGB alone. */
STUB_EXPORT bool Texture_IsSRGB_private(uint8_t format)
{
    return format == 1;
}

/* The renderer's textures by name: a texture named (at its creation in render.c, or later) is found
 * again under that name until it is renamed. */
static void name_key(char *key, size_t size, const char *name)
{
    snprintf(key, size, "Texture.Named:%s", name ? name : "");
}

STUB_EXPORT void *Texture_GetGlitchTexture_private(const char *name)
{
    char key[512];
    void *texture = NULL;
    name_key(key, sizeof key, name);
    stub_get(NULL, key, &texture, sizeof texture);
    return texture;
}

STUB_EXPORT const char *Texture_GetName_private(void *texture)
{
    return stub_get_str(texture, "Texture.Name");
}

STUB_EXPORT void Texture_SetName_private(void *texture, const char *name)
{
    char key[512];
    void *none = NULL;
    const char *previous = stub_get_str(texture, "Texture.Name");
    if (previous) {
        name_key(key, sizeof key, previous);
        stub_set(NULL, key, &none, sizeof none);
    }
    stub_set_str(texture, "Texture.Name", name);
    name_key(key, sizeof key, name);
    stub_set(NULL, key, &texture, sizeof texture);
}

/* A material's techniques are the ones its shader declares; the stand-in loads no shader, so no
 * technique name is known (-1) and the current one is never changed. */
STUB_EXPORT int32_t Material_GetTechniqueId_private(void *material, const char *name)
{
    return -1;
}

/* A texture keeps its three wrap modes (glitch.video.E_TEXTURE_CLAMP, a byte each) and hands them
 * back packed one byte each, R in the low byte. */
STUB_EXPORT void Texture_SetWrapMode_private(void *texture, uint8_t r, uint8_t s, uint8_t t)
{
    int32_t packed = r | s << 8 | t << 16;
    stub_set(texture, "Texture.WrapMode", &packed, sizeof packed);
}

STUB_EXPORT int32_t Texture_GetWrapMode_private(void *texture)
{
    int32_t packed;
    stub_get(texture, "Texture.WrapMode", &packed, sizeof packed);
    return packed;
}

/* The stand-in makes 2D textures only (Texture_CreateGlitchTexture_private): glitch.video's ETT_2D. */
STUB_EXPORT int32_t Texture_GetTextureType_private(void *texture)
{
    return 0;
}
