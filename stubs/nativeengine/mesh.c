/* Stand-in for the native engine (libnativeengine): the native side of a mesh component
 * (015_IxtarexEngine/src/MeshComponent.cs) as the painted ground draws its canvasses
 * (014_Game/src/Components/Map/GroundMeshComponent.cs). A mesh is a fresh zeroed handle that takes
 * parts made in code: a part keeps its primitive type, vertex count, primitive count and the bytes of
 * its vertices. A setter keeps its value where its getter reads it back, other calls return zero.
 * Nothing is drawn. */
#include "stub.h"

#include <stdio.h>

/* 015_IxtarexEngine/src/BaseDefines-min.cs GlitchVertexDescriptor, handed by value. */
typedef struct {
    uint32_t vertexSize, attributes, allAttributes, textureCount, fieldCount;
    uint32_t fieldAttributes[32], fieldAttributesReverseMap[32], fieldOffsets[32], fieldTypes[32], fieldArraySizes[32], fieldTypesSizes[32];
} GlitchVertexDescriptor;

STUB_EXPORT void *MeshComponent_Construct(void)
{
    return stub_new();
}

STUB_PROPERTY(bool, MeshComponent, CastShadow_private)
STUB_PROPERTY(bool, MeshComponent, ReceiveShadow_private)

/* A mesh made in code has no skeleton. */
STUB_EXPORT bool MeshComponent_GetSkinned(void *self)
{
    return false;
}

STUB_EXPORT void MeshComponent_Warmup_private(void *self)
{
}

STUB_EXPORT void MeshComponent_OnBeforeRender_private(void *self)
{
}

STUB_EXPORT void MeshComponent_SetupHardwareSkinning_private(void *self, int32_t bufferIndex)
{
}

STUB_EXPORT void MeshComponent_UpdateBoundingBox(void *self)
{
}

/* Every mesh takes parts made in code. */
STUB_EXPORT int32_t MeshComponent_InitCustomMesh_private(void *self)
{
    return 1;
}

STUB_EXPORT int32_t MeshComponent_GetPartCount_private(void *self)
{
    int32_t count;
    stub_get(self, "MeshComponent.PartCount", &count, sizeof count);
    return count;
}

STUB_EXPORT int32_t MeshComponent_GetPartCount(void *self)
{
    return MeshComponent_GetPartCount_private(self);
}

/* A part's value, kept under the part's index. */
static void part_set(void *self, int32_t part, const char *name, const void *value, size_t size)
{
    char key[64];
    snprintf(key, sizeof key, "MeshComponent.Part%d.%s", (int)part, name);
    stub_set(self, key, value, size);
}

static int32_t part_int(void *self, int32_t part, const char *name)
{
    char key[64];
    int32_t v;
    snprintf(key, sizeof key, "MeshComponent.Part%d.%s", (int)part, name);
    stub_get(self, key, &v, sizeof v);
    return v;
}

/* The part is added after the last one; its index is answered. */
STUB_EXPORT int32_t MeshComponent_CreateMeshPart_private(void *self, int32_t primitive, int32_t vertexCount, int32_t indexCount,
    GlitchVertexDescriptor vertexDescriptor, void *material, bool dynamicVertex, bool dynamicIndex)
{
    int32_t part = MeshComponent_GetPartCount_private(self), count = part + 1;
    part_set(self, part, "PrimitiveType", &primitive, sizeof primitive);
    part_set(self, part, "VertexCount", &vertexCount, sizeof vertexCount);
    part_set(self, part, "IndexCount", &indexCount, sizeof indexCount);
    part_set(self, part, "VertexSize", &vertexDescriptor.vertexSize, sizeof vertexDescriptor.vertexSize);
    stub_set(self, "MeshComponent.PartCount", &count, sizeof count);
    return part;
}

/* The parts are dropped: the next one made is the first. */
STUB_EXPORT void MeshComponent_Clear_private(void *self)
{
    int32_t count = 0;
    stub_set(self, "MeshComponent.PartCount", &count, sizeof count);
}

STUB_EXPORT int32_t MeshComponent_GetPrimitiveType_private(void *self, int32_t bufferIndex)
{
    return part_int(self, bufferIndex, "PrimitiveType");
}

STUB_EXPORT int32_t MeshComponent_GetVertexCount_private(void *self, int32_t bufferIndex)
{
    return part_int(self, bufferIndex, "VertexCount");
}

STUB_EXPORT int32_t MeshComponent_GetIndexCount_private(void *self, int32_t bufferIndex)
{
    return part_int(self, bufferIndex, "IndexCount");
}

STUB_EXPORT int32_t MeshComponent_GetPrimitiveCount_private(void *self, int32_t bufferIndex)
{
    return part_int(self, bufferIndex, "PrimitiveCount");
}

STUB_EXPORT void MeshComponent_SetPrimitiveCount_private(void *self, int32_t bufferIndex, int32_t value)
{
    part_set(self, bufferIndex, "PrimitiveCount", &value, sizeof value);
}

/* The whole vertex buffer of the part, as many bytes as given. */
STUB_EXPORT void MeshComponent_SetVertexData_private2(void *self, int32_t bufferIndex, void *data, int32_t dataSize, int32_t options)
{
    part_set(self, bufferIndex, "Vertices", data, (size_t)dataSize);
}
