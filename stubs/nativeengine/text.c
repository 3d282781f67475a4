/* Stand-in for the native engine's text fields (libnativeengine): the native side of
 * 015_IxtarexEngine/src/NativeTextfield.Native.cs. A text field is a fresh zeroed handle that keeps the
 * text and focus it is given; the stand-in lays out no glyph, so its metrics hand back the text with
 * zero size, and a link its text holds lies under each of its points. */
#include "stub.h"

static void *content_changed;
static void *embedded_movie_clip;

STUB_EXPORT void NativeTextfield_SetContentChangedDelegate(void *cb) { content_changed = cb; }
STUB_EXPORT void NativeTextfield_SetEmbeddedMovieClipCallback(void *cb) { embedded_movie_clip = cb; }

STUB_EXPORT void *NativeTextfield_Construct(void) { return stub_new(); }
STUB_EXPORT void NativeTextfield_Destruct(void *self) { stub_free(self); }
STUB_EXPORT void NativeTextfield_Init(void *self) { }

/* The definition data (EditTextDefinitionData) begins with the field's text, UTF-16 and null-terminated:
 * the field keeps a copy of it. */
STUB_EXPORT void NativeTextfield_SetData(void *self, void *data)
{
    const uint16_t *text = data ? *(const uint16_t *const *)data : NULL;
    size_t length = 0;
    while (text && text[length])
        length++;
    static const uint16_t none = 0;
    stub_set(self, "NativeTextfield.Text", text ? text : &none, (length + 1) * sizeof(uint16_t));
}

/* TextfieldMetrics: the laid-out text, its size and its line count; the text is the kept copy, laid
 * out at no size. */
typedef struct {
    const uint16_t *text;
    int32_t width;
    int32_t height;
    int32_t lineCount;
} TextfieldMetrics;

STUB_EXPORT void NativeTextfield_GetMetrics(void *self, TextfieldMetrics *metrics)
{
    metrics->text = (const uint16_t *)stub_get_str(self, "NativeTextfield.Text");
    metrics->width = 0;
    metrics->height = 0;
    metrics->lineCount = 0;
}

STUB_EXPORT void NativeTextfield_SetStyleSheet(void *self, const char *css)
{
    stub_set_str(self, "NativeTextfield.StyleSheet", css);
}

/* No line and no character is laid out: the callers take all-zero metrics and bounds. */
STUB_EXPORT bool NativeTextfield_GetLineMetrics(void *self, int32_t line, void *lineMetrics) { return false; }
STUB_EXPORT bool NativeTextfield_GetCharBoundaries(void *self, int32_t charIndex, void *bound) { return false; }

/* The filters (shadows, glows) drawn with the text: the stand-in only counts them. */
STUB_EXPORT void NativeTextfield_AddFilter(void *self, void *fParams, void *bParams, int32_t id)
{
    int32_t count;
    stub_get(self, "NativeTextfield.FilterCount", &count, sizeof count);
    count++;
    stub_set(self, "NativeTextfield.FilterCount", &count, sizeof count);
}

STUB_EXPORT void NativeTextfield_RemoveFilters(void *self)
{
    int32_t count = 0;
    stub_set(self, "NativeTextfield.FilterCount", &count, sizeof count);
}

/* The soft keyboard an editable field asks for; the stand-in has no soft keyboard to show. */
STUB_PROPERTY(int32_t, NativeTextfield, KeyboardType)

STUB_EXPORT void NativeTextfield_SetFocus(void *self, bool hasFocus)
{
    stub_set(self, "NativeTextfield.Focus", &hasFocus, sizeof hasFocus);
}

STUB_EXPORT bool NativeTextfield_IsKeyboardVisible(void *self) { return false; }

/* No glyph is laid out, so none is left to load: the field is ready to draw. Drawing keeps nothing. */
STUB_EXPORT bool NativeTextfield_PreloadGlyphs(void *self) { return true; }
STUB_EXPORT void NativeTextfield_SetGlyphTransforms(void *self, void *list) { }
/* The render data (passed by value) is not read. */
STUB_EXPORT void NativeTextfield_Render(void *self, void *renderHandler) { }

/* The link under a point of the field: no glyph is laid out, so a field whose kept text holds a link (an
 * anchor's href="...", ASCII as addresses are) has it at any point; a plain label has none (NULL). The
 * field keeps the link it hands back. */
STUB_EXPORT const char *NativeTextfield_GetHyperlink(void *self, float x, float y)
{
    static const char href[] = "href=\"";
    const uint16_t *text = (const uint16_t *)stub_get_str(self, "NativeTextfield.Text");
    for (size_t i = 0; text && text[i]; i++) {
        size_t k = 0;
        while (href[k] && text[i + k] == (uint16_t)href[k])
            k++;
        if (href[k])
            continue;
        char link[512];
        size_t n = 0;
        for (i += k; text[i] && text[i] != '"' && text[i] < 0x80 && n < sizeof link - 1; i++)
            link[n++] = (char)text[i];
        link[n] = 0;
        stub_set_str(self, "NativeTextfield.Hyperlink", link);
        return stub_get_str(self, "NativeTextfield.Hyperlink");
    }
    return NULL;
}
