/* Stand-in for the native engine and renderer: the entry points the menus' stage calls (the Flash
 * engine, the SWF and UI root components, their scene nodes, drawings, bitmaps, the profiler). The
 * stand-in draws nothing; a setter keeps its value where its getter reads it back, a _Construct or
 * Create hands back a fresh handle, a drawing keeps the outlines of its fills for its hit test, other
 * calls return zero. */
#include "stub.h"

#include <stdlib.h>

STUB_EXPORT void *FlashEngine_CreateCommandList(const char *debugName)
{
    return stub_new();
}

STUB_EXPORT void *FlashEngine_CreateDisplayContext(void *self)
{
    return stub_new();
}

STUB_EXPORT void FlashEngine_DestroyCommandList(void *commandList)
{
    stub_free(commandList);
}

STUB_EXPORT void FlashEngine_ReleaseDisplayContext(void *self, void *dc)
{
}

/* The texture caches' sizes (a Vector2, passed and returned through a pointer). */
STUB_EXPORT void FlashEngine_SetBitmapTextureCacheSize(void *self, const float *size)
{
    stub_set(self, "FlashEngine.BitmapTextureCacheSize", size, 2 * sizeof(float));
}

STUB_EXPORT void FlashEngine_GetBitmapTextureCacheSize(void *self, float *ret)
{
    stub_get(self, "FlashEngine.BitmapTextureCacheSize", ret, 2 * sizeof(float));
}

STUB_EXPORT void FlashEngine_SetGlyphTextureCacheSize(void *self, const float *size)
{
    stub_set(self, "FlashEngine.GlyphTextureCacheSize", size, 2 * sizeof(float));
}

STUB_EXPORT void FlashEngine_GetGlyphTextureCacheSize(void *self, float *ret)
{
    stub_get(self, "FlashEngine.GlyphTextureCacheSize", ret, 2 * sizeof(float));
}

/* The display context the stage draws into until it is set back to none. */
STUB_EXPORT void FlashEngine_SetDisplayContext(void *self, void *dc)
{
    stub_set(self, "FlashEngine.DisplayContext", &dc, sizeof dc);
}

STUB_EXPORT void FlashEngine_SetFontMaxScale(void *self, float maxScale)
{
    stub_set(self, "FlashEngine.FontMaxScale", &maxScale, sizeof maxScale);
}

STUB_EXPORT float FlashEngine_GetFontMaxScale(void *self)
{
    float v;
    stub_get(self, "FlashEngine.FontMaxScale", &v, sizeof v);
    return v;
}

STUB_EXPORT void FlashEngine_SetFontScale(void *self, float scale)
{
    stub_set(self, "FlashEngine.FontScale", &scale, sizeof scale);
}

STUB_EXPORT void InputManager_UpdateGamepadState(void *self)
{
}

STUB_EXPORT void NativeBitmapData_Clear(void *self)
{
}

STUB_EXPORT void *NativeBitmapData_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void NativeBitmapData_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void NativeBitmapData_Init(void *self, int32_t width, int32_t height, int32_t transparent)
{
    stub_set(self, "NativeBitmapData.Width", &width, sizeof width);
    stub_set(self, "NativeBitmapData.Height", &height, sizeof height);
}

/* The size a bitmap was made with; one loaded from a file reads 0 (its pixels are not read). */
STUB_EXPORT int32_t NativeBitmapData_GetWidth(void *self) { int32_t v; stub_get(self, "NativeBitmapData.Width", &v, sizeof v); return v; }
STUB_EXPORT int32_t NativeBitmapData_GetHeight(void *self) { int32_t v; stub_get(self, "NativeBitmapData.Height", &v, sizeof v); return v; }

bool TalrolinStream_private_Exists(const char *path);

/* A bitmap loads from a file the game data holds (its pixels are not read: nothing is drawn). */
STUB_EXPORT int32_t NativeBitmapData_InitFromFile(void *self, const char *path)
{
    return TalrolinStream_private_Exists(path);
}

STUB_EXPORT void *NativeGraphics_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void NativeGraphics_Destruct(void *self)
{
    stub_free(self);
}

/* A drawing keeps the edges of its fills' outlines, in twentieths of a pixel as moveTo and lineTo give
 * them; an outline closes back to its start at the next moveTo, fill or endFill. Lines drawn with no fill
 * open are strokes, which take no touch. */
typedef struct {
    bool filling;
    float pen[2];
    float start[2];
    int32_t edges;
} Pen;

typedef struct {
    float x0, y0, x1, y1;
} Edge;

static Pen pen_of(void *self)
{
    Pen pen;
    stub_get(self, "NativeGraphics.Pen", &pen, sizeof pen);
    return pen;
}

static void add_edge(void *self, Pen *pen, float x, float y)
{
    Edge *edges = malloc((pen->edges + 1) * sizeof *edges);
    stub_get(self, "NativeGraphics.Edges", edges, pen->edges * sizeof *edges);
    edges[pen->edges++] = (Edge){ pen->pen[0], pen->pen[1], x, y };
    stub_set(self, "NativeGraphics.Edges", edges, pen->edges * sizeof *edges);
    free(edges);
}

static void close_outline(void *self, Pen *pen)
{
    if (!pen->filling)
        return;
    if (pen->pen[0] != pen->start[0] || pen->pen[1] != pen->start[1])
        add_edge(self, pen, pen->start[0], pen->start[1]);
    pen->pen[0] = pen->start[0];
    pen->pen[1] = pen->start[1];
}

/* A fill starts its outline where the pen stands. */
static void begin_fill(void *self)
{
    Pen pen = pen_of(self);
    close_outline(self, &pen);
    pen.filling = true;
    pen.start[0] = pen.pen[0];
    pen.start[1] = pen.pen[1];
    stub_set(self, "NativeGraphics.Pen", &pen, sizeof pen);
}

STUB_EXPORT void NativeGraphics_beginFill(void *self, void *color)
{
    begin_fill(self);
}

/* A fill with a bitmap, drawn by nothing; the bitmap is known by its own handle. */
STUB_EXPORT void NativeGraphics_beginBitmapFill(void *self, void *bitmapInfo, void *matrix4, bool repeat)
{
    begin_fill(self);
}

/* Whether the point (in pixels) lies in one of the fills, by the even-odd rule Flash fills with: a ray from
 * the point crosses their outlines an odd number of times. */
STUB_EXPORT bool NativeGraphics_hitTest(void *self, float x, float y)
{
    Pen pen = pen_of(self);
    Edge *edges = malloc((pen.edges + 1) * sizeof *edges);
    stub_get(self, "NativeGraphics.Edges", edges, pen.edges * sizeof *edges);
    int32_t count = pen.edges;
    if (pen.filling)
        edges[count++] = (Edge){ pen.pen[0], pen.pen[1], pen.start[0], pen.start[1] };
    float px = x * 20, py = y * 20;
    bool inside = false;
    for (int32_t i = 0; i < count; i++) {
        Edge e = edges[i];
        if ((e.y0 > py) != (e.y1 > py) && px < e.x0 + (py - e.y0) * (e.x1 - e.x0) / (e.y1 - e.y0))
            inside = !inside;
    }
    free(edges);
    return inside;
}

STUB_EXPORT void *NativeBitmapData_GetBitmapInfoHandle(void *self)
{
    return self;
}

STUB_EXPORT void NativeGraphics_clear(void *self)
{
    Pen pen = { 0 };
    stub_set(self, "NativeGraphics.Pen", &pen, sizeof pen);
    stub_set(self, "NativeGraphics.Edges", "", 0);
}

STUB_EXPORT void NativeGraphics_endFill(void *self)
{
    Pen pen = pen_of(self);
    close_outline(self, &pen);
    pen.filling = false;
    stub_set(self, "NativeGraphics.Pen", &pen, sizeof pen);
}

STUB_EXPORT void NativeGraphics_lineStyle(void *self, void *color, float thickness)
{
}

STUB_EXPORT void NativeGraphics_lineTo(void *self, float x, float y)
{
    Pen pen = pen_of(self);
    if (pen.filling)
        add_edge(self, &pen, x, y);
    pen.pen[0] = x;
    pen.pen[1] = y;
    stub_set(self, "NativeGraphics.Pen", &pen, sizeof pen);
}

STUB_EXPORT void NativeGraphics_moveTo(void *self, float x, float y)
{
    Pen pen = pen_of(self);
    close_outline(self, &pen);
    pen.pen[0] = pen.start[0] = x;
    pen.pen[1] = pen.start[1] = y;
    stub_set(self, "NativeGraphics.Pen", &pen, sizeof pen);
}

STUB_EXPORT void NativeWorldDisplay_Advance(void *self, uint32_t dt)
{
}

STUB_EXPORT void *NativeWorldDisplay_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void NativeWorldDisplay_Destruct(void *self)
{
    stub_free(self);
}

/* The game object tree the display renders next; kept, nothing is drawn. */
STUB_EXPORT void NativeWorldDisplay_SetRoot(void *self, void *gameObject)
{
    stub_set(self, "NativeWorldDisplay.Root", &gameObject, sizeof gameObject);
}

STUB_EXPORT int32_t PlatformInfo_GetSafeAreaInsets_private(void *result)
{
    int32_t v;
    stub_get(result, "PlatformInfo.SafeAreaInsets_private", &v, sizeof v);
    return v;
}

STUB_EXPORT void *Profiler_CreateEventType(const char *context, int32_t enabled)
{
    return stub_new();
}

STUB_EXPORT int32_t Profiler_GetEventTypeDefaultMode_private(void)
{
    int32_t v;
    stub_get(NULL, "Profiler.EventTypeDefaultMode_private", &v, sizeof v);
    return v;
}

/* The layer a scene node renders in. */
STUB_PROPERTY(int32_t, SceneNodeComponent, RenderingLayer)

STUB_EXPORT void SceneNodeComponent_BindToExistingSceneNode_private(void *self, void *sceneNode)
{
    /* The component takes the node and its user data; it frees them with itself. */
    void *userData;
    if (!stub_get(sceneNode, "SceneNode.UserData", &userData, sizeof userData))
    {
        userData = stub_new();
        stub_set(sceneNode, "SceneNode.UserData", &userData, sizeof userData);
    }
    stub_set(self, "SceneNodeComponent.SceneNode", &sceneNode, sizeof sceneNode);
    stub_set(self, "SceneNodeComponent.UserData", &userData, sizeof userData);
}

STUB_EXPORT void SceneNodeUserData_SetCullMode(void *self, int32_t cullMode)
{
    stub_set(self, "SceneNodeUserData.CullMode", &cullMode, sizeof cullMode);
}

STUB_EXPORT void UIRootComponent_BindSceneNode(void *self, void *gameObject)
{
}

STUB_EXPORT void *UIRootComponent_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void *UIRootComponent_CreateSceneNode_private(void)
{
    /* The root's scene node, with its user data, is made before the component. */
    void *node = stub_new(), *userData = stub_new();
    stub_set(node, "SceneNode.UserData", &userData, sizeof userData);
    return node;
}

/* The colour mask the renderer puts on a game object's meshes (the UI's building highlight), kept on
 * the object: a multiply colour of four floats and an offset of four bytes. */
typedef struct { float r, g, b, a; } UiColor;
typedef struct { unsigned char r, g, b, a; } UiColor32;

STUB_EXPORT void GameObject_ApplyColourMask_private(void *self, const UiColor *multiply, const UiColor32 *offset)
{
    stub_set(self, "GameObject.ColourMaskMultiply", multiply, sizeof *multiply);
    stub_set(self, "GameObject.ColourMaskOffset", offset, sizeof *offset);
}

/* ---- The stage's rendering: the stand-in draws nothing, so a frame's render calls keep nothing ---- */

STUB_EXPORT void *FlashEngine_GetMainRenderHandler(void)
{
    return NULL;
}

STUB_EXPORT void FlashEngine_ExecuteTargetDisplayLists(void *self, void *dc)
{
}

STUB_EXPORT void FlashEngine_ExecuteDisplayLists(void *self, void *dc)
{
}

STUB_EXPORT void FlashEngine_SetCommandList(void *cmdListHandle)
{
}

STUB_EXPORT void FlashEngine_ExecuteCommandList(void *cmdListHandle)
{
}

STUB_EXPORT void FlashEngine_RecycleCommandList(void *cmdListHandle)
{
}

STUB_EXPORT void FlashEngine_SetBlendMode(void *self, void *renderHandler, int blendMode)
{
}

STUB_EXPORT void FlashEngine_BeginSubmitMask(void *self, void *renderHandler)
{
}

STUB_EXPORT void FlashEngine_EndSubmitMask(void *self, void *renderHandler)
{
}

STUB_EXPORT void FlashEngine_DisableMask(void *self, void *renderHandler)
{
}

STUB_EXPORT void FlashEngine_AddFilter(void *self, void *renderHandler, void *fParams, void *bParams, int id)
{
}

STUB_EXPORT void FlashEngine_BeginFilter(void *self, void *renderHandler, float x, float y, float width, float height)
{
}

STUB_EXPORT void FlashEngine_EndFilter(void *self, void *renderHandler, float x, float y, float width, float height)
{
}

STUB_EXPORT void SWFFile_BeginRender(void *self, void *viewport)
{
}

STUB_EXPORT void SWFFile_EndRender(void *self)
{
}

STUB_EXPORT void SWFFile_BeginPreRender(void *self)
{
}

STUB_EXPORT void SWFFile_EndPreRender(void *self)
{
}

/* The shape's data (passed by value) is not read. */
STUB_EXPORT void SWFFile_RenderShape(void *self, void *renderHandler)
{
}

/* The display objects' drawing (their render data, passed by value, is not read). */
STUB_EXPORT void NativeGraphics_Render(void *self, void *renderHandler)
{
}

STUB_EXPORT void NativeBitmapData_Render(void *self, void *renderHandler)
{
}

STUB_EXPORT void NativeBitmapData_RenderAlphaMask(void *self, void *renderHandler)
{
}

STUB_EXPORT void NativeBitmapData_RenderList(void *self, void *renderHandler)
{
}

STUB_EXPORT void NativeBitmapData_BeginBufferedRender(void *self)
{
}

STUB_EXPORT void NativeBitmapData_EndBufferedRender(void *self)
{
}

STUB_EXPORT void *NativeBitmapData_GetRenderHandlerBuffered(void *self)
{
    return NULL;
}

STUB_EXPORT void NativeBitmapData_SetDisplaySize(void *self, int32_t width, int32_t height)
{
    stub_set(self, "NativeBitmapData.DisplayWidth", &width, sizeof width);
    stub_set(self, "NativeBitmapData.DisplayHeight", &height, sizeof height);
}

STUB_EXPORT void NativeVideo_Render(void *self, void *renderHandler)
{
}

STUB_EXPORT void NativeVideo_SetDisplaySize(void *self, int32_t width, int32_t height)
{
    stub_set(self, "NativeVideo.DisplayWidth", &width, sizeof width);
    stub_set(self, "NativeVideo.DisplayHeight", &height, sizeof height);
}

STUB_EXPORT void NativeVideo2_Render(void *self, void *renderHandler)
{
}

STUB_EXPORT void NativeVideo2_SetDisplaySize(void *self, int32_t width, int32_t height)
{
    stub_set(self, "NativeVideo2.DisplayWidth", &width, sizeof width);
    stub_set(self, "NativeVideo2.DisplayHeight", &height, sizeof height);
}

STUB_EXPORT void NativeWorldDisplay_Render(void *self, void *renderHandler)
{
}

STUB_EXPORT void NativeWorldObject_Render(void *self, void *renderHandler)
{
}
