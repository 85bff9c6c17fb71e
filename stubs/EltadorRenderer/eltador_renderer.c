/*
 * Stands in for the native renderer library (Eltador.Renderer, and Eltador.dll when built with
 * ELTADOR_FLAT_ABI) that the renderer API wrapper (022_EltadorRendererApi) calls. The renderer is
 * not rebuilt: this plain library renders nothing. It keeps the state it was sent (models,
 * instances, materials, lights, scenes) so that it can be read back through the StandIn_
 * getters, hands out handles, and reports failures through its result codes and
 * Eltador_GetLastError. Only the entry points used by the wrapper's start and world/scene
 * transfer are exported.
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
    VIEW_DOES_NOT_EXIST = 16, VIEW_ALREADY_EXISTS = 17
};

#define MAX_ITEMS 256
#define NAME_LEN 256

typedef void (*CloseExtProc)(int returnCode, void *userData);
typedef int (*RendererErrorExtProc)(void *errorState, void *userData);
typedef void (*ResultProc)(int returnCode);
typedef void (*StatusProc)(int status);

typedef struct { uint32_t id; uint64_t vertices; uint64_t indices; } Model;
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
