/*
 * Stands in for the native embedded-window library (Eltador.WindowApi) that the renderer API
 * wrapper (Eltador.RendererApi, EltadorNativeWindowApi) calls. No window is made: starting a
 * renderer starts the stand-in renderer of eltador_renderer.c headless, and the window state
 * (rectangle, focus, minimized) is only kept.
 */
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

enum { OK = 0, INVALID_PARAMETER = 3, ENGINE_NOT_INITIALIZED = 6 };

typedef struct {
    uint8_t isStandalone, enableRpc, enableVideoPathEditor;
    int32_t hostApplication;
    const char *workingDirectory;
    const char *baseDirectoryWriteable;
    const char **preInitCommands;
    int32_t preInitCommandsCount;
} InitParams;

typedef void (*InitializedProc)(void *userInfo, int result);
typedef void (*StateProc)(void *userInfo, int state);
typedef struct { InitializedProc onInitialized; StateProc onFocusChange; StateProc onMinimizeChange; } WindowCallbacks;

int Eltador_Initialize_Headless(void *apiInstance, const char *basePath, const char *basePathWriteable,
                                void **eltadorInstance, void *onClose, void *onRendererError, void *userData,
                                const char **preInitCommands, int numOfPreInitCommands);
int Eltador_Uninitialize(void **eltadorInstance);

static struct { void *instance; int x, y; unsigned width, height; int focus, minimized; WindowCallbacks callbacks; void *userInfo; } window;

static int startRenderer(void *apiInstance, InitParams *initParams, void **eltadorInstance, void *onClose,
                         void *rendererErrorCallback, void *userInfo, int x, int y, int width, int height,
                         WindowCallbacks *windowCallbacks)
{
    if (!initParams || !eltadorInstance) return INVALID_PARAMETER;
    int result = Eltador_Initialize_Headless(apiInstance, initParams->workingDirectory, initParams->baseDirectoryWriteable,
                                             eltadorInstance, onClose, rendererErrorCallback, userInfo,
                                             initParams->preInitCommands, initParams->preInitCommandsCount);
    window.instance = result == OK ? *eltadorInstance : 0;
    window.x = x; window.y = y; window.width = (unsigned)width; window.height = (unsigned)height;
    window.userInfo = userInfo;
    if (windowCallbacks) window.callbacks = *windowCallbacks;
    if (window.callbacks.onInitialized) window.callbacks.onInitialized(userInfo, result);
    return result;
}

EXPORT int EltadorEmbeddedWindow_StartRenderer(void *apiInstance, InitParams *initParams, void **eltadorInstance,
                                               void *onClose, void *rendererErrorCallback, void *parentWindowHandle,
                                               void *userInfo, int x, int y, int width, int height,
                                               WindowCallbacks *windowCallbacks)
{
    (void)parentWindowHandle;
    return startRenderer(apiInstance, initParams, eltadorInstance, onClose, rendererErrorCallback, userInfo,
                         x, y, width, height, windowCallbacks);
}

EXPORT int EltadorEmbeddedWindow_StartRenderer2(void *apiInstance, InitParams *initParams, void **eltadorInstance,
                                                void *onClose, void *rendererErrorCallback, void *parentWindowHandle,
                                                void *userInfo, int x, int y, int width, int height,
                                                WindowCallbacks *windowCallbacks)
{
    (void)parentWindowHandle;
    return startRenderer(apiInstance, initParams, eltadorInstance, onClose, rendererErrorCallback, userInfo,
                         x, y, width, height, windowCallbacks);
}

EXPORT int EltadorEmbeddedWindow_GetNativeWindowHandle(void *eltadorInstance, void **windowHandle)
{
    if (!eltadorInstance || eltadorInstance != window.instance) return ENGINE_NOT_INITIALIZED;
    *windowHandle = 0;
    return OK;
}

EXPORT int EltadorEmbeddedWindow_SetWindowRect(void *eltadorInstance, int x, int y, unsigned width, unsigned height)
{
    if (!eltadorInstance || eltadorInstance != window.instance) return ENGINE_NOT_INITIALIZED;
    window.x = x; window.y = y; window.width = width; window.height = height;
    return OK;
}

EXPORT int EltadorEmbeddedWindow_Uninitialize(void **eltadorInstance)
{
    if (!eltadorInstance || !*eltadorInstance || *eltadorInstance != window.instance) return ENGINE_NOT_INITIALIZED;
    window.instance = 0;
    return Eltador_Uninitialize(eltadorInstance);
}

EXPORT int EltadorEmbeddedWindow_TriggerFocusChanged(void *eltadorInstance, int focus)
{
    if (!eltadorInstance || eltadorInstance != window.instance) return ENGINE_NOT_INITIALIZED;
    window.focus = focus;
    if (window.callbacks.onFocusChange) window.callbacks.onFocusChange(window.userInfo, focus);
    return OK;
}

EXPORT int EltadorEmbeddedWindow_TriggerMinimizeChanged(void *eltadorInstance, int minimize)
{
    if (!eltadorInstance || eltadorInstance != window.instance) return ENGINE_NOT_INITIALIZED;
    window.minimized = minimize;
    if (window.callbacks.onMinimizeChange) window.callbacks.onMinimizeChange(window.userInfo, minimize);
    return OK;
}
