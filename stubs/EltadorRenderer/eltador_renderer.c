/*
 * Stands in for the native renderer library (Eltador.Renderer, and Eltador.dll when built with
 * ELTADOR_FLAT_ABI) that the renderer API wrapper (022_EltadorRendererApi) calls. The renderer is
 * not rebuilt: this plain library renders nothing. It keeps the state it was sent (models,
 * instances, materials, lights, scenes) so that it can be read back through the StandIn_
 * getters, hands out handles, and reports failures through its result codes and
 * Eltador_GetLastError. Only the entry points used by the wrapper's start and world/scene
 * transfer, camera, date, console commands and captures are exported.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define EXPORT __attribute__((visibility("default")))

/* Values of the managed enum EltadorResult. */
enum {
    OK = 0, GENERIC_ERROR = 2, INVALID_PARAMETER = 3, INVALID_FILE = 4, ENGINE_NOT_INITIALIZED = 6,
    MODEL_DOES_NOT_EXIST = 7, MODEL_ALREADY_EXISTS = 8, MODEL_STILL_IN_USE = 9,
    INSTANCE_DOES_NOT_EXIST = 10, INSTANCE_ALREADY_EXISTS = 11,
    MATERIAL_DOES_NOT_EXIST = 12, MATERIAL_ALREADY_EXISTS = 13,
    LIGHT_DOES_NOT_EXIST = 14, LIGHT_ALREADY_EXISTS = 15,
    VIEW_DOES_NOT_EXIST = 16, VIEW_ALREADY_EXISTS = 17, IO_ERROR = 21
};

#define MAX_ITEMS 256
#define NAME_LEN 256

typedef void (*CloseExtProc)(int returnCode, void *userData);
typedef int (*RendererErrorExtProc)(void *errorState, void *userData);
typedef void (*ResultProc)(int returnCode);
typedef void (*StatusProc)(int status);

typedef struct { uint32_t id; uint64_t vertices; uint64_t indices; } Model;

/* Managed EltadorAPI.CameraParams (sequential layout); the flags say which fields are set. */
enum { CAMERA_POSITION = 1, CAMERA_ORIENTATION = 2, CAMERA_FOV = 4, CAMERA_RESOLUTION = 8, CAMERA_PROJECTION_TYPE = 1 << 10 };
typedef struct {
    uint16_t activeFields;
    float position[3];
    float orientation[4];
    float fov;
    uint8_t fovType;
    uint32_t resolution[2];
    float dofAmount, dofDistance;
    uint8_t dofAutoFocus;
    float exposure;
    uint8_t autoExposure, twoPoint, projectionType;
    float orthoWindow[4];
    uint8_t globalBBoxView;
} CameraParams;

/* Managed EltadorAPI.TimeData; sun mode 0 reads the date fields, 1 the sun vector. */
typedef struct { int sunMode; int day, month, year; float hour, diffHoursToGMT, longitude, latitude, sunX, sunY, sunZ; } TimeData;

typedef void (*ProgressProc)(float progress);
typedef void (*TransitionEndedProc)(uint8_t terminationCause);
typedef struct { uint32_t model; uint32_t instance; float translation[3]; } Instance;
typedef struct { uint32_t id; char diffuseFile[NAME_LEN]; } Material;
typedef struct { int id; char name[NAME_LEN]; float cameraPosition[3]; } Scene;

typedef struct {
    char basePath[NAME_LEN];
    int updating;
    CloseExtProc onClose;
    RendererErrorExtProc onRendererError;
    void *userData;
    StatusProc onHmdUsage;
    StatusProc onRayTracedSunShadows;
    int preInitCommands;
    int numModels, numInstances, numMaterials, numScenes;
    Model models[MAX_ITEMS];
    Instance instances[MAX_ITEMS];
    Material materials[MAX_ITEMS];
    Scene scenes[MAX_ITEMS];
    uint32_t lights[MAX_ITEMS];
    int numLights;
    CameraParams camera;
    TimeData date;
    int numConsoleCommands;
    char lastConsoleCommand[NAME_LEN];
} Renderer;

typedef struct { char logPath[NAME_LEN]; } Api;

static char lastError[1024];

static int fail(int result, const char *message, const char *detail)
{
    snprintf(lastError, sizeof lastError, "%s%s%s", message, detail ? ": " : "", detail ? detail : "");
    return result;
}

static void copyText(char *target, size_t size, const char *source)
{
    snprintf(target, size, "%s", source ? source : "");
}

/* UTF-16 text (the managed CrossPlatformStringMarshaler on Linux) to UTF-8. */
static void copyUtf16(char *target, size_t size, const uint16_t *source)
{
    size_t n = 0;
    for (; source && *source && n + 4 < size; source++) {
        uint32_t c = *source;
        if (c < 0x80) target[n++] = (char)c;
        else if (c < 0x800) { target[n++] = (char)(0xC0 | (c >> 6)); target[n++] = (char)(0x80 | (c & 0x3F)); }
        else { target[n++] = (char)(0xE0 | (c >> 12)); target[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); target[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    target[n] = 0;
}

static Model *findModel(Renderer *r, uint32_t id)
{
    for (int i = 0; i < r->numModels; i++) if (r->models[i].id == id) return &r->models[i];
    return NULL;
}

static int findInstance(Renderer *r, uint32_t model, uint32_t instance)
{
    for (int i = 0; i < r->numInstances; i++)
        if (r->instances[i].model == model && r->instances[i].instance == instance) return i;
    return -1;
}

static int findMaterial(Renderer *r, uint32_t id)
{
    for (int i = 0; i < r->numMaterials; i++) if (r->materials[i].id == id) return i;
    return -1;
}

static int findScene(Renderer *r, int id)
{
    for (int i = 0; i < r->numScenes; i++) if (r->scenes[i].id == id) return i;
    return -1;
}

/* ---- library and instance ---- */

EXPORT int Eltador_InitializeApi(const char *logFileOrDirectory, Api **apiInstance)
{
    if (!apiInstance) return fail(INVALID_PARAMETER, "No API handle target", NULL);
    *apiInstance = calloc(1, sizeof(Api));
    copyText((*apiInstance)->logPath, NAME_LEN, logFileOrDirectory);
    return OK;
}

EXPORT int Eltador_UninitializeApi(Api **apiInstance)
{
    if (!apiInstance || !*apiInstance) return fail(INVALID_PARAMETER, "No API handle", NULL);
    free(*apiInstance);
    *apiInstance = NULL;
    return OK;
}

EXPORT int Eltador_SetOptionalLogSink(Api *apiInstance, const char *logFilePath)
{
    if (!apiInstance) return fail(INVALID_PARAMETER, "No API handle", NULL);
    copyText(apiInstance->logPath, NAME_LEN, logFilePath);
    return OK;
}

EXPORT int Eltador_GetLastError(Renderer *eltadorInstance, char *message, uint64_t maxLength)
{
    (void)eltadorInstance;
    if (message && maxLength > 0) copyText(message, (size_t)maxLength, lastError);
    return OK;
}

static int startRenderer(const char *basePath, Renderer **eltadorInstance, int preInitCommands)
{
    struct stat info;
    if (!eltadorInstance) return fail(INVALID_PARAMETER, "No renderer handle target", NULL);
    *eltadorInstance = NULL;
    if (basePath && *basePath && (stat(basePath, &info) != 0 || !S_ISDIR(info.st_mode)))
        return fail(INVALID_FILE, "Renderer base path not found", basePath);
    Renderer *r = calloc(1, sizeof(Renderer));
    copyText(r->basePath, NAME_LEN, basePath);
    r->preInitCommands = preInitCommands;
    r->camera.activeFields = CAMERA_POSITION | CAMERA_ORIENTATION | CAMERA_FOV | CAMERA_RESOLUTION | CAMERA_PROJECTION_TYPE;
    r->camera.orientation[3] = 1.0f;
    r->camera.fov = 60.0f;
    r->camera.resolution[0] = 1920;
    r->camera.resolution[1] = 1080;
    r->date = (TimeData){ 0, 1, 8, 2017, 12.0f, 0.0f, 50.0f, 12.0f, 0.0f, -1.0f, 0.0f };
    *eltadorInstance = r;
    return OK;
}

EXPORT int Eltador_Initialize_Headless(Api *apiInstance, const char *basePath, const char *basePathWriteable,
                                       Renderer **eltadorInstance, CloseExtProc onClose,
                                       RendererErrorExtProc onRendererError, void *userData,
                                       const char **preInitCommands, int numOfPreInitCommands)
{
    (void)basePathWriteable; (void)preInitCommands;
    if (!apiInstance) return fail(ENGINE_NOT_INITIALIZED, "The API is not initialized", NULL);
    int result = startRenderer(basePath, eltadorInstance, numOfPreInitCommands);
    if (result == OK) {
        (*eltadorInstance)->onClose = onClose;
        (*eltadorInstance)->onRendererError = onRendererError;
        (*eltadorInstance)->userData = userData;
    }
    return result;
}

/* Flat entry point of Eltador.dll: UTF-16 working directory, callbacks without user data. */
EXPORT int Eltador_Initialize_From_Plugin(const uint16_t *workingDirectory, Renderer **eltadorInstance,
                                          ResultProc onClose, void *onRendererError, int standalone,
                                          int enableRpc, int windowMode, const uint16_t **preInitCommands,
                                          int numOfPreInitCommands)
{
    char basePath[NAME_LEN];
    (void)onClose; (void)onRendererError; (void)standalone; (void)enableRpc; (void)windowMode; (void)preInitCommands;
    copyUtf16(basePath, sizeof basePath, workingDirectory);
    return startRenderer(basePath, eltadorInstance, numOfPreInitCommands);
}

EXPORT int Eltador_Uninitialize(Renderer **eltadorInstance)
{
    if (!eltadorInstance || !*eltadorInstance) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    free(*eltadorInstance);
    *eltadorInstance = NULL;
    return OK;
}

EXPORT int Eltador_RegisterOnHmdUsageChanged(Renderer *r, StatusProc callback)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    r->onHmdUsage = callback;
    return OK;
}

EXPORT int Eltador_RegisterOnRayTracedSunShadowsStatusChange(Renderer *r, StatusProc callback)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    r->onRayTracedSunShadows = callback;
    return OK;
}

#ifdef ELTADOR_FLAT_ABI
EXPORT int Eltador_GetVersion(char *version, uint64_t maxLength)
#else
EXPORT int Eltador_GetVersion(Api *apiInstance, char *version, uint64_t maxLength)
#endif
{
    if (version && maxLength > 0) copyText(version, (size_t)maxLength, "0.0 (stand-in)");
    return OK;
}

#ifdef ELTADOR_FLAT_ABI
EXPORT int Eltador_GetVersionWithBuild(char *version, uint64_t maxLength)
#else
EXPORT int Eltador_GetVersionWithBuild(Api *apiInstance, char *version, uint64_t maxLength)
#endif
{
    if (version && maxLength > 0) copyText(version, (size_t)maxLength, "0.0.0 (stand-in)");
    return OK;
}

/* ---- world ---- */

EXPORT int Eltador_BeginUpdateWorld(Renderer *r)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (r->updating) return fail(5, "World update already begun", NULL);
    r->updating = 1;
    return OK;
}

EXPORT int Eltador_EndUpdateWorld(Renderer *r)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!r->updating) return fail(5, "No world update begun", NULL);
    r->updating = 0;
    return OK;
}

EXPORT int Eltador_UpdateWorld(Renderer *r, ResultProc onUpdate)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (onUpdate) onUpdate(OK);
    return OK;
}

EXPORT int Eltador_ClearWorld(Renderer *r)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    r->numModels = r->numInstances = r->numLights = 0;
    return OK;
}

EXPORT int Eltador_WaitForNumFramesRendered(Renderer *r, uint64_t numFrames)
{
    (void)numFrames;
    return r ? OK : fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
}

static int addModel(Renderer *r, uint32_t id, uint64_t vertices, uint64_t indices)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (findModel(r, id)) return fail(MODEL_ALREADY_EXISTS, "Model already exists", NULL);
    if (r->numModels == MAX_ITEMS) return fail(GENERIC_ERROR, "Too many models", NULL);
    r->models[r->numModels++] = (Model){ id, vertices, indices };
    return OK;
}

/* ModelGeometryParams: VertexBuffer, VertexBufferSize, UvBuffer, UvBufferSize, UvBacksidesBuffer,
   UvBacksidesBufferSize, NormalBuffer, NormalBufferSize, IndexBuffer, IndexBufferSize, ... */
typedef struct {
    void *vertexBuffer; uint64_t vertexBufferSize;
    void *uvBuffer; uint64_t uvBufferSize;
    void *uvBacksidesBuffer; uint64_t uvBacksidesBufferSize;
    void *normalBuffer; uint64_t normalBufferSize;
    void *indexBuffer; uint64_t indexBufferSize;
} ModelGeometryParams;

EXPORT int Eltador_CreateModelFromGeometry(Renderer *r, uint32_t modelDataId, const ModelGeometryParams *p)
{
    if (!p) return fail(INVALID_PARAMETER, "No geometry", NULL);
    return addModel(r, modelDataId, p->vertexBufferSize, p->indexBufferSize);
}

/* ModelGeometryParamsExtended: VertexAttributes (array of {buffer, dataType, attributeType,
   numberOfVertices}), NumberOfVertexAttributes, IndexBuffer, IndexBufferSize, ... */
typedef struct { void *vertexBuffer; int32_t dataType; int32_t attributeType; uint64_t numberOfVertices; } VertexAttribute;
typedef struct {
    const VertexAttribute *vertexAttributes; uint64_t numberOfVertexAttributes;
    void *indexBuffer; uint64_t indexBufferSize;
} ModelGeometryParamsExtended;

EXPORT int Eltador_CreateModelFromGeometryExtended(Renderer *r, uint32_t modelDataId, const ModelGeometryParamsExtended *p)
{
    if (!p) return fail(INVALID_PARAMETER, "No geometry", NULL);
    uint64_t vertices = p->numberOfVertexAttributes > 0 ? p->vertexAttributes[0].numberOfVertices : 0;
    return addModel(r, modelDataId, vertices, p->indexBufferSize);
}

EXPORT int Eltador_RemoveModel(Renderer *r, uint32_t modelDataId)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    Model *m = findModel(r, modelDataId);
    if (!m) return fail(MODEL_DOES_NOT_EXIST, "Model does not exist", NULL);
    for (int i = 0; i < r->numInstances; i++)
        if (r->instances[i].model == modelDataId) return fail(MODEL_STILL_IN_USE, "Model still has instances", NULL);
    *m = r->models[--r->numModels];
    return OK;
}

/* ModelInstanceParams: a column major mat4, translation in elements 12 to 14. */
typedef struct { float m[16]; } ModelInstanceParams;
typedef struct { uint32_t modelId; uint32_t instanceId; } ModelEntityId;

EXPORT int Eltador_AddModelInstance(Renderer *r, uint32_t modelDataId, uint32_t modelInstanceId, const ModelInstanceParams *p)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!p) return fail(INVALID_PARAMETER, "No instance parameters", NULL);
    if (!findModel(r, modelDataId)) return fail(MODEL_DOES_NOT_EXIST, "Model does not exist", NULL);
    if (findInstance(r, modelDataId, modelInstanceId) >= 0) return fail(INSTANCE_ALREADY_EXISTS, "Instance already exists", NULL);
    if (r->numInstances == MAX_ITEMS) return fail(GENERIC_ERROR, "Too many instances", NULL);
    r->instances[r->numInstances++] = (Instance){ modelDataId, modelInstanceId, { p->m[12], p->m[13], p->m[14] } };
    return OK;
}

EXPORT int Eltador_AddModelInstances(Renderer *r, uint32_t numInstances, const ModelEntityId *ids,
                                     const ModelInstanceParams *params, int32_t *results)
{
    int overall = OK;
    for (uint32_t i = 0; i < numInstances; i++) {
        int result = Eltador_AddModelInstance(r, ids[i].modelId, ids[i].instanceId, &params[i]);
        if (results) results[i] = result;
        if (result != OK) overall = result;
    }
    return overall;
}

EXPORT int Eltador_RemoveModelInstance(Renderer *r, uint32_t modelDataId, uint32_t instanceId)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    int i = findInstance(r, modelDataId, instanceId);
    if (i < 0) return fail(INSTANCE_DOES_NOT_EXIST, "Instance does not exist", NULL);
    r->instances[i] = r->instances[--r->numInstances];
    return OK;
}

EXPORT int Eltador_RemoveModelInstances(Renderer *r, uint32_t numInstances, const ModelEntityId *ids, int32_t *results)
{
    int overall = OK;
    for (uint32_t i = 0; i < numInstances; i++) {
        int result = Eltador_RemoveModelInstance(r, ids[i].modelId, ids[i].instanceId);
        if (results) results[i] = result;
        if (result != OK) overall = result;
    }
    return overall;
}

/* TextureParams_Ptr: four slots, each starting with its zero terminated UTF-8 file path. */
typedef struct { const char *file; float transformation[9]; uint8_t isInverted; float brightness; int32_t source; int32_t wcsType; } TextureSlot;
typedef struct { TextureSlot diffuse, bump, roughness, mask; } TextureParams;

EXPORT int Eltador_AddMaterial(Renderer *r, uint32_t uniqueId, const void *materialParameter, const TextureParams *textures)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!materialParameter || !textures) return fail(INVALID_PARAMETER, "No material parameters", NULL);
    if (findMaterial(r, uniqueId) >= 0) return fail(MATERIAL_ALREADY_EXISTS, "Material already exists", NULL);
    if (r->numMaterials == MAX_ITEMS) return fail(GENERIC_ERROR, "Too many materials", NULL);
    Material *m = &r->materials[r->numMaterials++];
    m->id = uniqueId;
    copyText(m->diffuseFile, NAME_LEN, textures->diffuse.file);
    return OK;
}

EXPORT int Eltador_RemoveMaterial(Renderer *r, uint32_t uniqueId)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    int i = findMaterial(r, uniqueId);
    if (i < 0) return fail(MATERIAL_DOES_NOT_EXIST, "Material does not exist", NULL);
    r->materials[i] = r->materials[--r->numMaterials];
    return OK;
}

EXPORT int Eltador_RemoveAllMaterials(Renderer *r)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    r->numMaterials = 0;
    return OK;
}

EXPORT int Eltador_AddLight(Renderer *r, uint32_t uniqueId, const void *lightParams)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!lightParams) return fail(INVALID_PARAMETER, "No light parameters", NULL);
    for (int i = 0; i < r->numLights; i++)
        if (r->lights[i] == uniqueId) return fail(LIGHT_ALREADY_EXISTS, "Light already exists", NULL);
    if (r->numLights == MAX_ITEMS) return fail(GENERIC_ERROR, "Too many lights", NULL);
    r->lights[r->numLights++] = uniqueId;
    return OK;
}

EXPORT int Eltador_RemoveLight(Renderer *r, uint32_t uniqueId)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    for (int i = 0; i < r->numLights; i++)
        if (r->lights[i] == uniqueId) { r->lights[i] = r->lights[--r->numLights]; return OK; }
    return fail(LIGHT_DOES_NOT_EXIST, "Light does not exist", NULL);
}

/* ---- scenes (views) ---- */

/* SceneParams starts with CameraParams: ushort active fields, then the position vec3. */
typedef struct { uint16_t activeFields; float position[3]; } SceneCamera;

EXPORT int Eltador_AddView(Renderer *r, int id, const uint16_t *name, const SceneCamera *sceneParams)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!sceneParams) return fail(INVALID_PARAMETER, "No scene parameters", NULL);
    if (findScene(r, id) >= 0) return fail(VIEW_ALREADY_EXISTS, "Scene already exists", NULL);
    if (r->numScenes == MAX_ITEMS) return fail(GENERIC_ERROR, "Too many scenes", NULL);
    Scene *s = &r->scenes[r->numScenes++];
    s->id = id;
    copyUtf16(s->name, NAME_LEN, name);
    memcpy(s->cameraPosition, sceneParams->position, sizeof s->cameraPosition);
    return OK;
}

EXPORT int Eltador_RemoveView(Renderer *r, int id)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    int i = findScene(r, id);
    if (i < 0) return fail(VIEW_DOES_NOT_EXIST, "Scene does not exist", NULL);
    for (; i + 1 < r->numScenes; i++) r->scenes[i] = r->scenes[i + 1];
    r->numScenes--;
    return OK;
}

EXPORT int Eltador_RemoveAllViews(Renderer *r)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    r->numScenes = 0;
    return OK;
}

/* ---- read back what the renderer was sent ---- */

EXPORT int StandIn_GetSceneCount(Renderer *r) { return r ? r->numScenes : -1; }

EXPORT int StandIn_GetScene(Renderer *r, int index, int *id, char *name, int nameSize, float *cameraPosition)
{
    if (!r || index < 0 || index >= r->numScenes) return INVALID_PARAMETER;
    *id = r->scenes[index].id;
    copyText(name, (size_t)nameSize, r->scenes[index].name);
    memcpy(cameraPosition, r->scenes[index].cameraPosition, 3 * sizeof(float));
    return OK;
}

EXPORT int StandIn_GetModel(Renderer *r, uint32_t id, uint64_t *vertices, uint64_t *indices)
{
    Model *m = r ? findModel(r, id) : NULL;
    if (!m) return MODEL_DOES_NOT_EXIST;
    *vertices = m->vertices;
    *indices = m->indices;
    return OK;
}

EXPORT int StandIn_GetInstance(Renderer *r, uint32_t model, uint32_t instance, float *translation)
{
    int i = r ? findInstance(r, model, instance) : -1;
    if (i < 0) return INSTANCE_DOES_NOT_EXIST;
    memcpy(translation, r->instances[i].translation, 3 * sizeof(float));
    return OK;
}

EXPORT int StandIn_GetMaterialDiffuseFile(Renderer *r, uint32_t id, char *file, int fileSize)
{
    int i = r ? findMaterial(r, id) : -1;
    if (i < 0) return MATERIAL_DOES_NOT_EXIST;
    copyText(file, (size_t)fileSize, r->materials[i].diffuseFile);
    return OK;
}

/* ---- camera, date and console ---- */

EXPORT int Eltador_GetCamera(Renderer *r, CameraParams *cameraParams)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!cameraParams) return fail(INVALID_PARAMETER, "No camera target", NULL);
    *cameraParams = r->camera;
    return OK;
}

/* Takes over the fields the given camera marks as set; the move is instant, so a transition ends
   completed at once. */
EXPORT int Eltador_SetCamera(Renderer *r, const CameraParams *cameraParams, uint32_t transitionFlags, TransitionEndedProc onTransitionEnded)
{
    (void)transitionFlags;
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!cameraParams) return fail(INVALID_PARAMETER, "No camera parameters", NULL);
    uint16_t fields = cameraParams->activeFields;
    CameraParams *c = &r->camera;
    if (fields & CAMERA_POSITION) memcpy(c->position, cameraParams->position, sizeof c->position);
    if (fields & CAMERA_ORIENTATION) memcpy(c->orientation, cameraParams->orientation, sizeof c->orientation);
    if (fields & CAMERA_FOV) { c->fov = cameraParams->fov; c->fovType = cameraParams->fovType; }
    if (fields & CAMERA_RESOLUTION) memcpy(c->resolution, cameraParams->resolution, sizeof c->resolution);
    if (fields & CAMERA_PROJECTION_TYPE) c->projectionType = cameraParams->projectionType;
    c->activeFields |= fields;
    if (onTransitionEnded) onTransitionEnded(0);
    return OK;
}

EXPORT int Eltador_GetDate(Renderer *r, TimeData *timeData)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!timeData) return fail(INVALID_PARAMETER, "No date target", NULL);
    *timeData = r->date;
    return OK;
}

EXPORT int Eltador_ExecuteConsoleCommand(Renderer *r, const uint16_t *command, int waitForExecution)
{
    (void)waitForExecution;
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!command) return fail(INVALID_PARAMETER, "No console command", NULL);
    copyUtf16(r->lastConsoleCommand, NAME_LEN, command);
    r->numConsoleCommands++;
    return OK;
}

/* ---- capturing ---- */

/* The stand-in renders nothing: a capture writes a 1x1 PNG where the image would go, reports full
   progress and finishes at once. */
static const unsigned char placeholderPng[] = {
    0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
    0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x06, 0x00, 0x00, 0x00, 0x1F, 0x15, 0xC4,
    0x89, 0x00, 0x00, 0x00, 0x0B, 0x49, 0x44, 0x41, 0x54, 0x78, 0xDA, 0x63, 0x60, 0x00, 0x02, 0x00,
    0x00, 0x05, 0x00, 0x01, 0xE9, 0xFA, 0xDC, 0xD8, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44,
    0xAE, 0x42, 0x60, 0x82
};

static int capture(Renderer *r, const uint16_t *fileName, ResultProc onFinished, ProgressProc onUpdate)
{
    char path[NAME_LEN * 4];
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!fileName || !*fileName) return fail(INVALID_PARAMETER, "No capture file name", NULL);
    copyUtf16(path, sizeof path, fileName);
    FILE *file = fopen(path, "wb");
    if (!file) return fail(IO_ERROR, "Cannot write capture file", path);
    size_t written = fwrite(placeholderPng, 1, sizeof placeholderPng, file);
    fclose(file);
    if (written != sizeof placeholderPng) return fail(IO_ERROR, "Cannot write capture file", path);
    if (onUpdate) onUpdate(1.0f);
    if (onFinished) onFinished(OK);
    return OK;
}

EXPORT int Eltador_StartScreenshotCapturing(Renderer *r, const uint16_t *fileName, ResultProc onFinished, ProgressProc onUpdate, int waitForCmdExecution)
{
    (void)waitForCmdExecution;
    return capture(r, fileName, onFinished, onUpdate);
}

EXPORT int Eltador_StartBatchScreenshotCapturing(Renderer *r, const uint16_t *filePattern, ResultProc onFinished, ProgressProc onUpdate, int waitForCmdExecution)
{
    (void)waitForCmdExecution;
    return capture(r, filePattern, onFinished, onUpdate);
}

EXPORT int Eltador_StartPanoramaCapturing(Renderer *r, const uint16_t *fileName, ResultProc onFinished, ProgressProc onUpdate, int waitForCmdExecution)
{
    (void)waitForCmdExecution;
    return capture(r, fileName, onFinished, onUpdate);
}

EXPORT int Eltador_StartVideoCapturing(Renderer *r, const uint16_t *fileName, ResultProc onFinished, ProgressProc onUpdate, int waitForCmdExecution)
{
    (void)waitForCmdExecution;
    return capture(r, fileName, onFinished, onUpdate);
}

/* Captures finish within their start call, so there is never one left to cancel. */
EXPORT int Eltador_CancelCapturing(Renderer *r)
{
    return r ? OK : fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
}

EXPORT int StandIn_GetConsoleCommandCount(Renderer *r) { return r ? r->numConsoleCommands : -1; }
