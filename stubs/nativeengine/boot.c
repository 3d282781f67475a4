/* Stand-in for the native engine's boot (libnativeengine): the main loop that hands the arguments to
 * the managed start callback and then calls the application's update callback once a frame until the
 * loop is ended; the application object that the managed GameApplication wraps; and the native side of
 * what the boot calls on its way: the systems the application creates, the world and its objects, the
 * file system the game data is read through (data paths, the save and cache folders) and the menus'
 * movies. Nothing is drawn. The host can take the focus from the application, as the phone does when another
 * app or its notification shade comes over the game (NativeEngineStandIn_FocusLost), send it to the background
 * and bring it back (NativeEngineStandIn_Background, NativeEngineStandIn_Foreground), and end it as a phone's
 * host ends an app, which it first sends to the background (NativeEngineStandIn_End: the game's quit, and the
 * start's stop). */
#define _POSIX_C_SOURCE 200809L

#include "stub.h"

#include <math.h>
#include <stdatomic.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef int (*OnStartedFunction)(const char *argument);
typedef void (*OnEndedFunction)(void);
typedef bool (*UpdateWorldsFunction)(double frameTime, double dt);
typedef void (*AppEventFunction)(void);

/* MainLoop.ModeType crosses as int; NotStarted = -1. */
enum { MODE_NOT_STARTED = -1 };

static int mode = MODE_NOT_STARTED;
static atomic_bool started;
static atomic_bool ending;
static OnEndedFunction onEnded;

/* The one application the loop updates: set by GameApplication_Construct, cleared when it is destroyed. */
static void *application;
static UpdateWorldsFunction update;
static AppEventFunction appMinimized;
static AppEventFunction appResumed;
static AppEventFunction appFocusLost;
static AppEventFunction appFocusGained;
static atomic_int frameCounter;

static double now_seconds(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (double)ts.tv_sec + (double)ts.tv_nsec / 1e9;
}

static double loopStart;

/* ---- MainLoop ---- */

/* The loop: the registered update callback once a frame, with the time since the loop started and
 * the time since the previous frame, until MainLoop_End or MainLoop_Stop; then the managed side ends. */
static void run_loop(void)
{
    double previous = now_seconds();
    while (!atomic_load(&ending)) {
        double begin = now_seconds();
        atomic_fetch_add(&frameCounter, 1);
        if (update)
            update(begin - loopStart, begin - previous);
        previous = begin;
    }
    atomic_store(&started, false);
    mode = MODE_NOT_STARTED;
    if (onEnded) {
        OnEndedFunction ended = onEnded;
        onEnded = NULL;
        ended();
    }
}

/* The engine passes its command line to the managed side as one string, one argument a line, and
 * then runs the loop in the thread that started it. */
STUB_EXPORT int MainLoop_Start(int argc, const char **argv, int startMode, OnStartedFunction onStarted)
{
    size_t length = 1;
    for (int i = 0; i < argc; i++)
        length += strlen(argv[i] ? argv[i] : "") + 1;
    char *joined = calloc(1, length);
    for (int i = 0; i < argc; i++) {
        if (i > 0)
            strcat(joined, "\n");
        strcat(joined, argv[i] ? argv[i] : "");
    }

    mode = startMode;
    atomic_store(&ending, false);
    atomic_store(&started, true);
    atomic_store(&frameCounter, 0);
    loopStart = now_seconds();
    int result = onStarted ? onStarted(joined) : 0;
    free(joined);
    run_loop();
    return result;
}

STUB_EXPORT void MainLoop_End(void)
{
    atomic_store(&ending, true);
}

STUB_EXPORT void MainLoop_Stop(void)
{
    atomic_store(&ending, true);
}

STUB_EXPORT void *DeviceEventDispatcherComponent_Construct(void *showTextAlertCallback)
{
    return stub_new();
}

STUB_EXPORT void DeviceEventDispatcherComponent_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void NativeEngineStandIn_End(void);

/* The game asks to quit: the host ends it (a restart is the host's to make, and there is no host here to
 * make it). */
STUB_EXPORT void DeviceEventDispatcherComponent_ExitApplication_private(void *self, bool restart)
{
    NativeEngineStandIn_End();
}

STUB_EXPORT bool MainLoop_IsStarted(void)
{
    return atomic_load(&started);
}

STUB_EXPORT int MainLoop_GetMode(void)
{
    return mode;
}

STUB_EXPORT void MainLoop_SetOnEnded(OnEndedFunction function)
{
    onEnded = function;
}

STUB_GLOBAL_PROPERTY(bool, MainLoop, IsEditor_private)
STUB_GLOBAL_PROPERTY(bool, MainLoop, IsRenderThreadDisabled_private)

/* No syslog, no data watcher (auto make) here. */
STUB_EXPORT bool MainLoop_IsAutoMake(void)
{
    return false;
}

/* ---- GameApplication ---- */

STUB_EXPORT void *GameApplication_Construct(UpdateWorldsFunction updateFunction, AppEventFunction minimized,
                                            AppEventFunction resumed, AppEventFunction focusLost,
                                            AppEventFunction focusGained, AppEventFunction willCreateSurface,
                                            AppEventFunction surfaceCreated)
{
    application = stub_new();
    update = updateFunction;
    appMinimized = minimized;
    appResumed = resumed;
    appFocusLost = focusLost;
    appFocusGained = focusGained;
    return application;
}

/* The host's side, told on the calling thread: the application loses the focus. */
STUB_EXPORT void NativeEngineStandIn_FocusLost(void)
{
    if (application && appFocusLost)
        appFocusLost();
}

/* The application goes to the background: it loses the focus, then it is minimised. */
STUB_EXPORT void NativeEngineStandIn_Background(void)
{
    NativeEngineStandIn_FocusLost();
    if (application && appMinimized)
        appMinimized();
}

/* The application comes back: it is resumed, then it gains the focus. */
STUB_EXPORT void NativeEngineStandIn_Foreground(void)
{
    if (application && appResumed)
        appResumed();
    if (application && appFocusGained)
        appFocusGained();
}

/* The host ends the application: it goes to the background, then the loop ends. */
STUB_EXPORT void NativeEngineStandIn_End(void)
{
    NativeEngineStandIn_Background();
    atomic_store(&ending, true);
}

/* The application stops being updated once it is destroyed. */
STUB_EXPORT void GameApplication_Destroy_private(void *self)
{
    if (self == application) {
        update = NULL;
        application = NULL;
    }
}

STUB_EXPORT void GameApplication_Destruct(void *self)
{
    GameApplication_Destroy_private(self);
    stub_free(self);
}

STUB_EXPORT int GameApplication_GetFrameCounter(void *self)
{
    return atomic_load(&frameCounter);
}

STUB_PROPERTY(float, GameApplication, FramerateLimit)
STUB_EXPORT void GameApplication_SetPlayMode_private(void *self, int value)
{
    stub_set(self, "GameApplication.PlayMode", &value, sizeof value);
}

STUB_EXPORT int GameApplication_GetPlayMode(void *self)
{
    int v;
    stub_get(self, "GameApplication.PlayMode", &v, sizeof v);
    return v;
}
STUB_PROPERTY(void *, GameApplication, ActiveWorld)

/* Holds the frame that began at beginFrameTime (seconds since the loop started) to the framerate limit. */
STUB_EXPORT void GameApplication_LimitFramerate(void *self, double beginFrameTime)
{
    float limit = GameApplication_GetFramerateLimit(self);
    if (limit <= 0)
        return;
    double wait = beginFrameTime + 1.0 / limit - (now_seconds() - loopStart);
    if (wait > 0) {
        struct timespec ts = { (time_t)wait, (long)((wait - (double)(time_t)wait) * 1e9) };
        nanosleep(&ts, NULL);
    }
}

typedef struct { int32_t DrawCalls, Triangles, FPS; } FrameStats;

/* Nothing is drawn, so a frame shows no draw calls and no triangles. */
STUB_EXPORT FrameStats GameApplication_SwapBuffers(void *self)
{
    FrameStats stats = { 0, 0, 0 };
    return stats;
}

/* The platform this stand-in runs on. */
STUB_EXPORT const char *GameApplication_GetCurrentPlatform(void *self)
{
    return "Linux";
}

/* PlatformId: Linux = 7. */
STUB_EXPORT int GameApplication_GetPlatformId(void *self)
{
    return 7;
}

/* ---- Called on the way: the native log and the platform ---- */

typedef void (*LogFunction)(int logLevel, const char *category, const char *log);
static LogFunction logFunction;

/* The engine's own log lines go to this managed function; the stand-in writes none. */
STUB_EXPORT void Logger_SetLogFunction(LogFunction function)
{
    logFunction = function;
}

/* PlatformInfo.PlatformType: Linux = 6. */
STUB_EXPORT int PlatformInfo_GetCurrentPlatform(void)
{
    return 6;
}

/* ---- FileSystemManager: the data paths the engine reads its files from ---- */

#define MAX_DATA_PATHS 32

static char *dataPaths[MAX_DATA_PATHS];
static int dataPathCount;

STUB_EXPORT void *FileSystemManager_Construct(void)
{
    return stub_new();
}

/* The engine has one file system manager at a time: its data paths go with it. */
STUB_EXPORT void FileSystemManager_Destruct(void *self)
{
    while (dataPathCount > 0)
        free(dataPaths[--dataPathCount]);
    stub_free(self);
}

STUB_EXPORT void FileSystemManager_SetCallback(void *self, void *fileOpened)
{
    stub_set(self, "FileSystemManager.FileOpened", &fileOpened, sizeof fileOpened);
}

STUB_EXPORT void FileSystemManager_SetCallback0(void *self, void *fileClosed)
{
    stub_set(self, "FileSystemManager.FileClosed", &fileClosed, sizeof fileClosed);
}

STUB_EXPORT void FileSystemManager_Init_private(void *self, const char *rootPath, const char *dataPath)
{
    stub_set_str(self, "FileSystemManager.RootPath", rootPath);
    stub_set_str(self, "FileSystemManager.DataPath", dataPath);
}

/* A path put in front is searched before the others. */
STUB_EXPORT void FileSystemManager_AddDataPath_private(void *self, const char *dataPath, bool front)
{
    if (!dataPath || dataPathCount == MAX_DATA_PATHS)
        return;
    if (front) {
        memmove(dataPaths + 1, dataPaths, dataPathCount * sizeof *dataPaths);
        dataPaths[0] = strdup(dataPath);
    } else {
        dataPaths[dataPathCount] = strdup(dataPath);
    }
    dataPathCount++;
}

STUB_EXPORT void FileSystemManager_RemoveDataPath_private(void *self, const char *dataPath)
{
    for (int i = 0; dataPath && i < dataPathCount; i++) {
        if (strcmp(dataPaths[i], dataPath) == 0) {
            free(dataPaths[i]);
            memmove(dataPaths + i, dataPaths + i + 1, (dataPathCount - i - 1) * sizeof *dataPaths);
            dataPathCount--;
            return;
        }
    }
}

/* The search paths as a JSON array of strings. */
STUB_EXPORT const char *FileSystemManager_GetSearchPaths_private(void *self)
{
    size_t length = 3;
    for (int i = 0; i < dataPathCount; i++)
        length += 2 * strlen(dataPaths[i]) + 3;
    char *json = calloc(1, length);
    char *out = json;
    *out++ = '[';
    for (int i = 0; i < dataPathCount; i++) {
        if (i > 0)
            *out++ = ',';
        *out++ = '"';
        for (const char *c = dataPaths[i]; *c; c++) {
            if (*c == '"' || *c == '\\')
                *out++ = '\\';
            *out++ = *c;
        }
        *out++ = '"';
    }
    *out = ']';
    stub_set_str(self, "FileSystemManager.SearchPaths", json);
    free(json);
    return stub_get_str(self, "FileSystemManager.SearchPaths");
}

STUB_EXPORT void FileSystemManager_SetUseObfuscatedFileSystem(void *self, bool useObfuscated)
{
    stub_set(self, "FileSystemManager.UseObfuscatedFileSystem", &useObfuscated, sizeof useObfuscated);
}

/* Not on Android: no package data folder and no package files. */
STUB_EXPORT const char *FileSystemManager_GetAndroidDataFolderPath(void)
{
    return NULL;
}

STUB_EXPORT void *FileSystemManager_ListApkFiles_private(void *self, const char *rootPath)
{
    return NULL;
}

/* ---- TalrolinStream_private: files of the data paths, the save folder and the cache folder ---- */

/* TalrolinStream_private.LocationType and OpenMode. */
enum { LOCATION_ASSET, LOCATION_SAVE, LOCATION_CACHE, LOCATION_ASSET_BUILT_WIN };
enum { OPEN_READ, OPEN_WRITE, OPEN_WRITE_COMPRESSED, OPEN_APPEND };

typedef struct Stream {
    FILE *file;
    int mode;
} Stream;

static const char *folder(const char *leaf, char *buffer, size_t size)
{
    const char *tmp = getenv("TMPDIR");
    snprintf(buffer, size, "%s/nativeengine/%s", tmp && *tmp ? tmp : "/tmp", leaf);
    return buffer;
}

STUB_EXPORT const char *TalrolinStream_private_GetSavePath(void)
{
    static char path[4096];
    return folder("Save", path, sizeof path);
}

STUB_EXPORT const char *TalrolinStream_private_GetCachePath(void)
{
    static char path[4096];
    return folder("Cache", path, sizeof path);
}

static void make_parent_folders(const char *path)
{
    char buffer[4096];
    snprintf(buffer, sizeof buffer, "%s", path);
    for (char *c = buffer + 1; *c; c++) {
        if (*c == '/') {
            *c = 0;
            mkdir(buffer, 0777);
            *c = '/';
        }
    }
}

static bool is_file(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

/* The file a relative asset path names: the first data path that holds it, else the first data path. */
static bool asset_path(const char *relativePath, bool mustExist, char *out, size_t size)
{
    if (relativePath[0] == '/') {
        snprintf(out, size, "%s", relativePath);
        return !mustExist || is_file(out);
    }
    for (int i = 0; i < dataPathCount; i++) {
        snprintf(out, size, "%s/%s", dataPaths[i], relativePath);
        if (is_file(out))
            return true;
    }
    if (mustExist || dataPathCount == 0)
        return false;
    snprintf(out, size, "%s/%s", dataPaths[0], relativePath);
    return true;
}

STUB_EXPORT void *TalrolinStream_private_Construct(const char *relativePath, int location, int mode)
{
    Stream *stream = stub_new();
    char path[4096];
    bool found;
    if (!relativePath)
        return stream;
    if (location == LOCATION_SAVE || location == LOCATION_CACHE) {
        char base[4096];
        folder(location == LOCATION_SAVE ? "Save" : "Cache", base, sizeof base);
        snprintf(path, sizeof path, "%s/%s", base, relativePath);
        found = true;
    } else {
        found = asset_path(relativePath, mode == OPEN_READ, path, sizeof path);
    }
    if (!found)
        return stream;
    if (mode != OPEN_READ)
        make_parent_folders(path);
    stream->mode = mode;
    stream->file = fopen(path, mode == OPEN_READ ? "rb" : mode == OPEN_APPEND ? "ab" : "w+b");
    return stream;
}

STUB_EXPORT void TalrolinStream_private_Destruct(void *self)
{
    Stream *stream = self;
    if (stream && stream->file)
        fclose(stream->file);
    stub_free(self);
}

STUB_EXPORT bool TalrolinStream_private_GetIsOpen(void *self)
{
    return ((Stream *)self)->file != NULL;
}

STUB_EXPORT bool TalrolinStream_private_GetCanRead(void *self)
{
    Stream *stream = self;
    return stream->file && stream->mode == OPEN_READ;
}

STUB_EXPORT bool TalrolinStream_private_GetCanWrite(void *self)
{
    Stream *stream = self;
    return stream->file && stream->mode != OPEN_READ;
}

STUB_EXPORT bool TalrolinStream_private_GetCanSeek(void *self)
{
    return ((Stream *)self)->file != NULL;
}

STUB_EXPORT int TalrolinStream_private_GetLength(void *self)
{
    Stream *stream = self;
    struct stat st;
    if (!stream->file)
        return 0;
    fflush(stream->file);
    return fstat(fileno(stream->file), &st) == 0 ? (int)st.st_size : 0;
}

STUB_EXPORT int TalrolinStream_private_GetPosition(void *self)
{
    Stream *stream = self;
    return stream->file ? (int)ftell(stream->file) : 0;
}

STUB_EXPORT void TalrolinStream_private_SetPosition(void *self, int pos)
{
    Stream *stream = self;
    if (stream->file)
        fseek(stream->file, pos, SEEK_SET);
}

/* seekOrigin is System.IO.SeekOrigin: Begin, Current, End. */
STUB_EXPORT int TalrolinStream_private_Seek(void *self, int pos, int seekOrigin)
{
    Stream *stream = self;
    if (!stream->file)
        return 0;
    fseek(stream->file, pos, seekOrigin == 1 ? SEEK_CUR : seekOrigin == 2 ? SEEK_END : SEEK_SET);
    return (int)ftell(stream->file);
}

STUB_EXPORT void TalrolinStream_private_SetLength(void *self, int length)
{
    Stream *stream = self;
    if (stream->file) {
        fflush(stream->file);
        if (ftruncate(fileno(stream->file), length) != 0)
            return;
    }
}

STUB_EXPORT void TalrolinStream_private_Flush(void *self)
{
    Stream *stream = self;
    if (stream->file)
        fflush(stream->file);
}

STUB_EXPORT int TalrolinStream_private_Read(void *self, void *buffer, int offset, int count)
{
    Stream *stream = self;
    if (!stream->file || count <= 0)
        return 0;
    return (int)fread((char *)buffer + offset, 1, (size_t)count, stream->file);
}

STUB_EXPORT void TalrolinStream_private_Write(void *self, void *buffer, int offset, int count)
{
    Stream *stream = self;
    if (stream->file && count > 0)
        fwrite((char *)buffer + offset, 1, (size_t)count, stream->file);
}

STUB_EXPORT void TalrolinStream_private_Write0(void *self, const char *text)
{
    Stream *stream = self;
    if (stream->file && text)
        fputs(text, stream->file);
}

STUB_EXPORT bool TalrolinStream_private_Exists(const char *path)
{
    char found[4096];
    return path && asset_path(path, true, found, sizeof found);
}

/* Exists looks at the disk each time, so there is no cache to clear. */
STUB_EXPORT void TalrolinStream_private_InvalidateExistenceCache(void)
{
}

/* No data watcher here: the function is kept and never called. */
STUB_EXPORT void TalrolinStream_private_SetFileChangedFunction(void *self, void *function)
{
    stub_set(self, "TalrolinStream_private.FileChangedFunction", &function, sizeof function);
}

/* ---- PathsSettingsComponent: where the engine's config files lie in the data folder ---- */

STUB_EXPORT const char *PathsSettingsComponent_GetGlueFilePath_private(void)
{
    return "Config/Glue.json";
}

/* ---- GameObject: each object gets a scene node of its own, with its user data, at the origin ---- */

typedef struct { float x, y, z; } Vector3;
typedef struct { float x, y, z, w; } Quaternion;

STUB_EXPORT void *GameObject_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void GameObject_Destruct(void *self)
{
    void *node, *userData;
    stub_get(self, "GameObject.SceneNode", &node, sizeof node);
    stub_get(self, "GameObject.OwnSceneNodeUserData", &userData, sizeof userData);
    stub_free(userData);
    stub_free(node);
    stub_free(self);
}

STUB_EXPORT void GameObject_BindToNewSceneNode_private(void *self, void *world)
{
    void *node = stub_new(), *userData = stub_new();
    Vector3 one = { 1, 1, 1 };
    Quaternion identity = { 0, 0, 0, 1 };
    stub_set(self, "GameObject.SceneNode", &node, sizeof node);
    stub_set(self, "GameObject.SceneNodeUserData", &userData, sizeof userData);
    stub_set(self, "GameObject.OwnSceneNodeUserData", &userData, sizeof userData);
    stub_set(self, "GameObject.LocalScale", &one, sizeof one);
    stub_set(self, "GameObject.LocalRotation", &identity, sizeof identity);
}

STUB_EXPORT void *GameObject_GetSceneNodeUserData_private(void *self)
{
    void *userData;
    stub_get(self, "GameObject.SceneNodeUserData", &userData, sizeof userData);
    return userData;
}

/* The transform getters write to ret, the setters read from value. */
#define GAMEOBJECT_TRANSFORM(T, Name) \
    STUB_EXPORT void GameObject_Set##Name##_private(void *self, const T *value) { stub_set(self, "GameObject." #Name, value, sizeof *value); } \
    STUB_EXPORT void GameObject_Get##Name##_private(void *self, T *ret) { stub_get(self, "GameObject." #Name, ret, sizeof *ret); }

GAMEOBJECT_TRANSFORM(Vector3, LocalPosition)
GAMEOBJECT_TRANSFORM(Quaternion, LocalRotation)
GAMEOBJECT_TRANSFORM(Vector3, LocalScale)

/* ---- SWFFile: the menus' movies; the stand-in draws nothing, so every movie it loads is empty ---- */

STUB_EXPORT void SWFFile_load(void *self, const char *fname)
{
    /* An empty movie plays at the Flash player's default frame rate. */
    int fps = 24;
    stub_set_str(self, "SWFFile.File", fname);
    stub_set(self, "SWFFile.FPS", &fps, sizeof fps);
}

STUB_EXPORT int32_t SWFFile_GetFPS(void *self)
{
    int32_t fps;
    stub_get(self, "SWFFile.FPS", &fps, sizeof fps);
    return fps;
}

/* ---- GraphicsSystem: a render pass state is a handle of its own ---- */

STUB_EXPORT void *GraphicsSystem_CreateRenderPassState_private(void)
{
    return stub_new();
}

STUB_EXPORT void GraphicsSystem_DestroyRenderPassState_private(void *state)
{
    stub_free(state);
}

/* ==== The other entry points the boot calls: a _Construct hands back a fresh zeroed handle, a setter keeps its
 * value where its getter reads it back, other calls return zero. ==== */

/* ---- AssetBuilder ---- */

STUB_EXPORT void *AssetBuilder_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void AssetBuilder_Destruct(void *self)
{
    stub_free(self);
}

/* ---- ColladaManager ---- */

STUB_EXPORT void *ColladaManager_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void ColladaManager_Destruct(void *self)
{
    stub_free(self);
}

/* ---- DeviceLogger ---- */

STUB_EXPORT void DeviceLogger_Log(const char *log)
{
}

/* ---- DrawDebug: the stand-in's renderer draws nothing, so the debug shapes are not kept ---- */

STUB_EXPORT void DrawDebug_DrawAABB(const void *minEdge, const void *maxEdge, unsigned int color)
{
}

STUB_EXPORT void DrawDebug_DrawCircle(const void *center, float radius, unsigned int color, int duration)
{
}

STUB_EXPORT void DrawDebug_DrawPoint(const void *position, unsigned int color, int duration)
{
}

STUB_EXPORT void DrawDebug_SwapAndClear(void)
{
}

/* ---- FlashEngine ---- */

STUB_EXPORT void *FlashEngine_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void FlashEngine_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void FlashEngine_SetDefaultFile_private(void *self, void *file)
{
    stub_set(self, "FlashEngine.DefaultFile_private", &file, sizeof file);
}

/* ---- GameApplication ---- */

STUB_EXPORT void GameApplication_AddSystem_private(void *self, void *system)
{
}

STUB_EXPORT void GameApplication_BeginRenderFrame(void *self)
{
}

STUB_EXPORT void GameApplication_EndRenderFrame(void *self)
{
}

STUB_EXPORT void GameApplication_LoadingThreadPoolInitialization_private(void)
{
}

STUB_EXPORT void GameApplication_LoadingThreadPoolTermination_private(void)
{
}

STUB_EXPORT void GameApplication_RemoveSystem_private(void *self, void *system)
{
}

STUB_EXPORT void GameApplication_RemoveUnusedGlitchResources_private(void *self, uint32_t flags)
{
}

/* No native task is ever queued here: the time slice given passes with none run. */
STUB_EXPORT bool GameApplication_ConsumeNativeTasks(void *self, double time)
{
    struct timespec slice = { (time_t)time, (long)((time - (time_t)time) * 1e9) };
    nanosleep(&slice, NULL);
    return false;
}

STUB_EXPORT void GameApplication_SetRenderThreadEnabled(bool value)
{
    stub_set(NULL, "GameApplication.RenderThreadEnabled", &value, sizeof value);
}

STUB_EXPORT bool GameApplication_GetRenderThreadEnabled(void)
{
    bool v;
    stub_get(NULL, "GameApplication.RenderThreadEnabled", &v, sizeof v);
    return v;
}

/* ---- GameObject ---- */

STUB_EXPORT void GameObject_OnParentChanged_private(void *self, void *newParent)
{
}

STUB_EXPORT void GameObject_SetEnabled_private(void *self, bool value)
{
    stub_set(self, "GameObject.Enabled_private", &value, sizeof value);
}

/* ---- GlueSystem ---- */

STUB_EXPORT void *GlueSystem_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void GlueSystem_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void GlueSystem_Init_private(void *self)
{
}

STUB_EXPORT void GlueSystem_Update_private(void *self, float dt)
{
}

/* The CRM configuration handed to the native side (its ads and banners); nothing reads it back. */
STUB_EXPORT void GlueSystem_SetCRMConfig_internal(void *self, const char *config, bool hasAds, bool hasBanners)
{
}

/* ---- GraphicsSystem ---- */

STUB_EXPORT void GraphicsSystem_CommitRenderWarmup(void *self)
{
}

STUB_EXPORT void *GraphicsSystem_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void GraphicsSystem_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void GraphicsSystem_Init_private(void *self)
{
}

STUB_EXPORT void GraphicsSystem_Run_private(void *self)
{
}

STUB_EXPORT void GraphicsSystem_SetPostProcessManager_private(void *self, void *instance)
{
    stub_set(self, "GraphicsSystem.PostProcessManager_private", &instance, sizeof instance);
}

STUB_EXPORT void GraphicsSystem_ShowSplashScreen(void *self, const char *splashscreenFileName)
{
}

/* ---- InputManager ---- */

STUB_EXPORT void *InputManager_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void InputManager_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void InputManager_Initialize_private(void *self)
{
}

STUB_EXPORT bool InputManager_IsDeviceConnected(void *self, int32_t device)
{
    /* The keyboard (InputManager.InputDevice.Keyboard), whose keys are the phone's (Keyboard.c). */
    return device == 1;
}

STUB_EXPORT bool InputManager_IsGamepadConnected(void *self, int32_t gamepadIndex)
{
    return 0;
}

STUB_EXPORT void InputManager_RegisterDeviceConnectionCallback(void *self, void *callback)
{
}

STUB_EXPORT void InputManager_RegisterInputCallbacks(void *self, void *mouseCallback, void *keyboardCallback, void *gamepadConnectionCallback, void *gamepadPauseCallback, void *gamepadButtonCallback, void *gamepadCursorCallback, void *gamepadSensorCallback, void *touchPadCallback)
{
}

STUB_EXPORT void InputManager_RegisterKeyboardVisibilityCallback(void *self, void *showCallback, void *hideCallback)
{
}

STUB_EXPORT void InputManager_ShowKeyboard(void *self, bool visible)
{
}

STUB_EXPORT void InputManager_UnregisterDeviceConnectionCallback(void *self)
{
}

STUB_EXPORT void InputManager_UnregisterInputCallbacks(void *self)
{
}

STUB_EXPORT void InputManager_UnregisterKeyboardVisibilityCallback(void *self)
{
}

/* ---- MenuManager ---- */

STUB_EXPORT void *MenuManager_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void MenuManager_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void MenuManager_Initialize_private(void *self)
{
}

STUB_EXPORT void MenuManager_SetGetTextureProc(void *self, void *getTextureProc)
{
    stub_set(self, "MenuManager.GetTextureProc", &getTextureProc, sizeof getTextureProc);
}

STUB_EXPORT bool MenuManager_SetInitializationParameters_private(void *self, const char *initializationParametersStr)
{
    return 0;
}

STUB_EXPORT void MenuManager_SetOnGameSwfRenderEventProc(void *self, void *onGameSwfBeforeRenderProc, void *onGameSwfAfterRenderProc)
{
}

STUB_EXPORT void MenuManager_SetOnGetFile_private(void *self, void *onGetFile)
{
    stub_set(self, "MenuManager.OnGetFile_private", &onGetFile, sizeof onGetFile);
}

STUB_EXPORT void MenuManager_SetOnLoading(void *self, void *onBeginLoading, void *onEndLoading)
{
}

STUB_EXPORT void MenuManager_SetPopZip(void *self, void *popZipProc)
{
    stub_set(self, "MenuManager.PopZip", &popZipProc, sizeof popZipProc);
}

STUB_EXPORT void MenuManager_SetPushZip(void *self, void *pushZipProc)
{
    stub_set(self, "MenuManager.PushZip", &pushZipProc, sizeof pushZipProc);
}

STUB_EXPORT void MenuManager_SetScreenConnectionCallbacks(void *self, void *connected, void *disconnected)
{
}

/* ---- PostProcessManager ---- */

STUB_EXPORT void *PostProcessManager_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void PostProcessManager_Destruct(void *self)
{
    stub_free(self);
}

/* ---- RenderTarget ---- */

STUB_EXPORT void *RenderTarget_Construct(int32_t displayId)
{
    return stub_new();
}

STUB_EXPORT void RenderTarget_Destruct(void *self)
{
    stub_free(self);
}

/* A render target is the size of the phone's screen, landscape full HD: the UI's stage takes it. */
STUB_EXPORT int32_t RenderTarget_GetHeight_private(void *self)
{
    return 1080;
}

STUB_EXPORT int32_t RenderTarget_GetWidth_private(void *self)
{
    return 1920;
}

/* ---- SWFFile ---- */

STUB_EXPORT void *SWFFile_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void SWFFile_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void SWFFile_Unload(void *self)
{
}

/* The movie's camera looks at the stage plane from where the plane fills the screen's width (the render
   target's 1920) at Flash's default 55-degree field of view. */
STUB_EXPORT float SWFFile_GetCameraDistance(void *self)
{
    return (float)(1920 / 2 / tan(55.0 / 2 * 3.14159265358979 / 180));
}

STUB_EXPORT void SWFFile_getCharacterIds(void *self, void *ids)
{
}

STUB_EXPORT void SWFFile_getCharacterTypes(void *self, void *types)
{
}

STUB_EXPORT int32_t SWFFile_getCharactersCount(void *self)
{
    return 0;
}

STUB_EXPORT int32_t SWFFile_getFrameCount(void *self, int32_t id)
{
    return 0;
}

STUB_EXPORT int32_t SWFFile_getFrameLabelCount(void *self, int32_t id)
{
    return 0;
}

STUB_EXPORT int32_t SWFFile_getImportURLCount(void *self)
{
    return 0;
}

STUB_EXPORT int32_t SWFFile_getSymbolCount(void *self)
{
    return 0;
}

/* ---- SceneNodeUserData ---- */

STUB_EXPORT int32_t SceneNodeUserData_GetLayerCount(void *self)
{
    return 0;
}

/* ---- ServerManager ---- */

STUB_EXPORT void *ServerManager_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void ServerManager_Destruct(void *_self)
{
    stub_free(_self);
}

STUB_EXPORT void ServerManager_Update_private(void *_self, float dt)
{
}

/* ---- TrackingManager ---- */

STUB_EXPORT void *TrackingManager_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void TrackingManager_Destroy_private(void *self)
{
}

STUB_EXPORT void TrackingManager_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void TrackingManager_Initialize_private(void *self)
{
}

STUB_EXPORT void TrackingManager_Update_private(void *self, float dt)
{
}

/* Nothing is tracked, so there is nothing to hold while the application is out of focus. */
STUB_EXPORT void TrackingManager_Suspend_private(void *self)
{
}

STUB_EXPORT void TrackingManager_Resume_private(void *self)
{
}

/* ---- Watchdog ---- */

STUB_EXPORT void *Watchdog_Construct(void)
{
    return stub_new();
}

STUB_EXPORT void Watchdog_CreateTimer_private(void *self, int32_t id, int32_t timeoutSeconds)
{
}

STUB_EXPORT void Watchdog_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void Watchdog_SetWatchdogTimedOutCallback_private(void *self, void *callback)
{
    stub_set(self, "Watchdog.WatchdogTimedOutCallback_private", &callback, sizeof callback);
}

STUB_EXPORT void Watchdog_Update_private(void *self, float dt)
{
}

/* ---- World ---- */

STUB_EXPORT void *World_BeginResourceWaitGroup_private(void)
{
    return NULL;
}

STUB_EXPORT void *World_Construct(bool headLess)
{
    return stub_new();
}

STUB_EXPORT void World_Destruct(void *self)
{
    stub_free(self);
}

STUB_EXPORT void World_FlushRenderWorkQueue_private(void *self)
{
}

STUB_EXPORT int32_t World_GetRenderFilterMask(void *self)
{
    int32_t v;
    stub_get(self, "World.RenderFilterMask", &v, sizeof v);
    return v;
}

STUB_EXPORT void World_SetRenderFilterMask(void *self, int32_t mask)
{
    stub_set(self, "World.RenderFilterMask", &mask, sizeof mask);
}

STUB_EXPORT void World_Render_private(void *self, void *target, void *camera, int32_t filter, void *clearColor, int32_t matTechMap, void *rootObject)
{
}

STUB_EXPORT void World_SetOnBeginPostProcess_private(void *self, void *onBeginPostProcess)
{
    stub_set(self, "World.OnBeginPostProcess_private", &onBeginPostProcess, sizeof onBeginPostProcess);
}

STUB_EXPORT void World_SetOnBeginRender_private(void *self, void *onBeginRender)
{
    stub_set(self, "World.OnBeginRender_private", &onBeginRender, sizeof onBeginRender);
}

STUB_EXPORT void World_SetOnEndPostProcess_private(void *self, void *onEndPostProcess)
{
    stub_set(self, "World.OnEndPostProcess_private", &onEndPostProcess, sizeof onEndPostProcess);
}

STUB_EXPORT void World_SetOnEndRender_private(void *self, void *onEndPostRender)
{
    stub_set(self, "World.OnEndRender_private", &onEndPostRender, sizeof onEndPostRender);
}

STUB_EXPORT void World_SetOnRenderLoading_private(void *self, void *onRenderLoading)
{
    stub_set(self, "World.OnRenderLoading_private", &onRenderLoading, sizeof onRenderLoading);
}

STUB_EXPORT void World_SetRenderLayerHandlerCallbacks(void *self, void *onBeginRenderLayerCallback, void *onEndRenderLayerCallback)
{
}

STUB_EXPORT void World_SetRoot_private(void *self, void *gameObject)
{
    stub_set(self, "World.Root_private", &gameObject, sizeof gameObject);
}

STUB_EXPORT void World_SwapRenderWorkQueue_private(void *self)
{
}

STUB_EXPORT void World_UpdateRenderSceneManager_private(void *self, void *camera, double dt)
{
}

STUB_EXPORT void World_UpdateTransformations_private(void *self)
{
}

