/* Stand-in for the native engine (libnativeengine): the native side of a video (NativeVideo.cs, which
 * the UI's Video makes, as the level-up's unlock popup does). The handle keeps the file it was
 * handed, its position and whether it is paused; no video is decoded, so it raises no event. Its
 * display size and rendering are in ui.c. */
#include "stub.h"

STUB_EXPORT void *NativeVideo_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void NativeVideo_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void NativeVideo_Load(void *self, const char *path)
{
    stub_set_str(self, "NativeVideo.Path", path);
}

STUB_EXPORT void NativeVideo_Seek(void *self, float time)
{
    stub_set(self, "NativeVideo.Time", &time, sizeof time);
}

STUB_EXPORT void NativeVideo_Pause(void *self)
{
    bool paused = true;
    stub_set(self, "NativeVideo.Paused", &paused, sizeof paused);
}

STUB_EXPORT void NativeVideo_Resume(void *self)
{
    bool paused = false;
    stub_set(self, "NativeVideo.Paused", &paused, sizeof paused);
}
