/*
 * Stands in for the native renderer library (Eltador.Renderer, and Eltador.dll when built with
 * ELTADOR_FLAT_ABI) that the renderer API wrapper (Eltador.RendererApi) calls. The renderer is
 * not rebuilt: this plain library renders nothing. It keeps the state it was sent (models,
 * instances, materials, lights, scenes) so that it can be read back through the StandIn_
 * getters, hands out handles, and reports failures through its result codes and
 * Eltador_GetLastError. Only the entry points used by the wrapper's start and world/scene
 * transfer, camera, date, console commands and captures are exported, with the entity groups,
 * placeholders, footprints, callback registrations and bump-map detection the core calls when the
 * renderer starts or a world is sent.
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
    VIEW_DOES_NOT_EXIST = 16, VIEW_ALREADY_EXISTS = 17, IO_ERROR = 21,
    GROUP_ALREADY_EXISTS = 24, GROUP_DOES_NOT_EXIST = 25, INVALID_STATE = 26, GROUP_EMPTY = 28
};

/* Values of the managed enum BumpMapKind. */
enum { BUMP_UNDEFINED = 0, BUMP_BUMP = 1, BUMP_NORMAL = 2, BUMP_DISPLACEMENT = 3 };

#define MAX_ITEMS 256
#define NAME_LEN 256

typedef void (*CloseExtProc)(int returnCode, void *userData);
typedef int (*RendererErrorExtProc)(void *errorState, void *userData);
typedef void (*ResultProc)(int returnCode);
typedef void (*StatusProc)(int status);

/* Model bounds are taken from its positions, so that group bounding boxes and footprints can be
   worked out from what was sent. */
typedef struct { uint32_t id; uint64_t vertices; uint64_t indices; float min[3], max[3]; } Model;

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
typedef struct { uint32_t model; uint32_t instance; float translation[3]; float m[16]; } Instance;
typedef struct { uint32_t modelId; uint32_t instanceId; } ModelEntityId;

/* An entity group: a set of model (placeholder 0) or placeholder (placeholder 1) instances. */
#define MAX_GROUPS 32
typedef struct { ModelEntityId id; int placeholder; } GroupMember;
typedef struct { int id; int numMembers; GroupMember members[MAX_ITEMS]; } Group;

/* Placeholders are models of their own id space, instanced with a 3x3 rotation-scale and a
   translation (managed PlaceholderTransformation). */
typedef struct { float rotationScale[9]; float translation[3]; } PlaceholderTransformation;
typedef struct { uint32_t placeholder; uint32_t instance; PlaceholderTransformation transformation; } PlaceholderInstance;

/* Managed GlmSharp.vec3 and EltadorAPI.BoundingBox (min, max), passed by value. */
typedef struct { float x, y, z; } Vec3;
typedef struct { Vec3 min, max; } BoundingBox;

typedef void (*BoundingBoxProc)(int groupId, BoundingBox boundingBox);
typedef void (*FootprintPathsProc)(uint32_t numPaths, const uint32_t *numVerticesPerPath, uint32_t numTotalVertices, const float *vertices, void *customData);
typedef void (*EntityInteractionProc)(int entityType, uint32_t modelId, uint32_t instanceId, uint32_t change, uint32_t *interactionParams);
typedef void (*GroupTranslationProc)(int dragState, Vec3 translation);
typedef void (*CameraParamsProc)(const void *cameraParams);
typedef void (*CallbackProc)(void);

/* One interaction callback per entity type and group, filtered by the event mask. */
typedef struct { int entityType; int groupId; uint32_t eventMask; EntityInteractionProc callback; } InteractionSubscription;

/* Registered callbacks the managed side hands over and keeps alive; the stand-in has no input, so
   only the ones its calls imply are called (camera changes, bounding boxes, footprints). */
enum {
    CB_ENTITY_SELECTION, CB_ANNOTATION_SELECTION, CB_MOVEMENT_MODE, CB_DATE_PARAMS, CB_CAMERA_PARAMS,
    CB_KEYFRAME_CREATED, CB_KEYFRAME_ENTERED, CB_AREA_SELECTION_STATE, CB_AREA_SELECTION,
    CB_PLACEHOLDER_TRANSFORMED, CB_PLACEHOLDER_TRANSFORMATION_STATUS, CB_PLACEHOLDER_PLACED, CB_GROUP_TRANSLATION,
    CB_INPUT_DEVICE, NUM_CALLBACKS
};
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
    int numGroups, numPlaceholders, numPlaceholderInstances, numInteractions;
    Group groups[MAX_GROUPS];
    Model placeholders[MAX_ITEMS];
    PlaceholderInstance placeholderInstances[MAX_ITEMS];
    InteractionSubscription interactions[MAX_GROUPS];
    CallbackProc callbacks[NUM_CALLBACKS];
    int consoleEnabled, selectionModeEnabled;
    float minimalPlaceholderScale;
    int translatedGroup; /* -1 while not in group translation mode */
    int groupTranslationDirection;
    int rotationMarkerShown;
    float rotationPivot[3];
    unsigned char *videoPath; /* serialized video path as last set, kept as is */
    int videoPathSize;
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

static void leaveGroups(Renderer *r, int placeholder, ModelEntityId id);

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
    r->translatedGroup = -1;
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
    free((*eltadorInstance)->videoPath);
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

/* The stand-in draws on no GPU: it offers none of the GPU features (hardware ray tracing, DLSS). */
#ifdef ELTADOR_FLAT_ABI
EXPORT int Eltador_GetSupportedGPUFeatureFlags(uint16_t *gpuFeatureFlags)
#else
EXPORT int Eltador_GetSupportedGPUFeatureFlags(Api *apiInstance, uint16_t *gpuFeatureFlags)
#endif
{
    *gpuFeatureFlags = 0;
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
    for (int g = 0; g < r->numGroups; g++) {
        int kept = 0;
        for (int i = 0; i < r->groups[g].numMembers; i++)
            if (r->groups[g].members[i].placeholder) r->groups[g].members[kept++] = r->groups[g].members[i];
        r->groups[g].numMembers = kept;
    }
    return OK;
}

EXPORT int Eltador_WaitForNumFramesRendered(Renderer *r, uint64_t numFrames)
{
    (void)numFrames;
    return r ? OK : fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
}

/* Bounds of n packed float3 positions (all zero without positions). */
static void setBounds(Model *m, const float *positions, uint64_t n)
{
    for (uint64_t v = 0; positions && v < n; v++)
        for (int k = 0; k < 3; k++) {
            float x = positions[v * 3 + k];
            if (v == 0 || x < m->min[k]) m->min[k] = x;
            if (v == 0 || x > m->max[k]) m->max[k] = x;
        }
}

static int addModel(Renderer *r, uint32_t id, uint64_t vertices, uint64_t indices, const float *positions)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (findModel(r, id)) return fail(MODEL_ALREADY_EXISTS, "Model already exists", NULL);
    if (r->numModels == MAX_ITEMS) return fail(GENERIC_ERROR, "Too many models", NULL);
    r->models[r->numModels] = (Model){ id, vertices, indices };
    setBounds(&r->models[r->numModels++], positions, vertices);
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
    return addModel(r, modelDataId, p->vertexBufferSize, p->indexBufferSize, p->vertexBuffer);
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
    const float *positions = NULL;
    for (uint64_t i = 0; i < p->numberOfVertexAttributes; i++)
        if (p->vertexAttributes[i].attributeType == 0 /* POSITION */ && p->vertexAttributes[i].dataType == 3 /* VEC3_SFLOAT_32 */)
            positions = p->vertexAttributes[i].vertexBuffer;
    return addModel(r, modelDataId, vertices, p->indexBufferSize, positions);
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

EXPORT int Eltador_AddModelInstance(Renderer *r, uint32_t modelDataId, uint32_t modelInstanceId, const ModelInstanceParams *p)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!p) return fail(INVALID_PARAMETER, "No instance parameters", NULL);
    if (!findModel(r, modelDataId)) return fail(MODEL_DOES_NOT_EXIST, "Model does not exist", NULL);
    if (findInstance(r, modelDataId, modelInstanceId) >= 0) return fail(INSTANCE_ALREADY_EXISTS, "Instance already exists", NULL);
    if (r->numInstances == MAX_ITEMS) return fail(GENERIC_ERROR, "Too many instances", NULL);
    r->instances[r->numInstances] = (Instance){ modelDataId, modelInstanceId, { p->m[12], p->m[13], p->m[14] } };
    memcpy(r->instances[r->numInstances++].m, p->m, sizeof p->m);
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
    leaveGroups(r, 0, (ModelEntityId){ modelDataId, instanceId });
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

/* ---- entity groups ---- */

static Group *findGroup(Renderer *r, int id)
{
    for (int i = 0; i < r->numGroups; i++) if (r->groups[i].id == id) return &r->groups[i];
    return NULL;
}

static int findPlaceholderInstance(Renderer *r, uint32_t placeholder, uint32_t instance)
{
    for (int i = 0; i < r->numPlaceholderInstances; i++)
        if (r->placeholderInstances[i].placeholder == placeholder && r->placeholderInstances[i].instance == instance) return i;
    return -1;
}

static Model *findPlaceholder(Renderer *r, uint32_t id)
{
    for (int i = 0; i < r->numPlaceholders; i++) if (r->placeholders[i].id == id) return &r->placeholders[i];
    return NULL;
}

static int findMember(Group *g, int placeholder, ModelEntityId id)
{
    for (int i = 0; i < g->numMembers; i++)
        if (g->members[i].placeholder == placeholder && g->members[i].id.modelId == id.modelId && g->members[i].id.instanceId == id.instanceId) return i;
    return -1;
}

/* A removed instance leaves every group it was in. */
static void leaveGroups(Renderer *r, int placeholder, ModelEntityId id)
{
    for (int g = 0; g < r->numGroups; g++) {
        int i = findMember(&r->groups[g], placeholder, id);
        if (i >= 0) r->groups[g].members[i] = r->groups[g].members[--r->groups[g].numMembers];
    }
}

EXPORT int Eltador_CreateEntityGroup(Renderer *r, int groupId)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (findGroup(r, groupId)) return fail(GROUP_ALREADY_EXISTS, "Entity group already exists", NULL);
    if (r->numGroups == MAX_GROUPS) return fail(GENERIC_ERROR, "Too many entity groups", NULL);
    r->groups[r->numGroups++] = (Group){ .id = groupId };
    return OK;
}

EXPORT int Eltador_RemoveEntityGroup(Renderer *r, int groupId)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    Group *g = findGroup(r, groupId);
    if (!g) return fail(GROUP_DOES_NOT_EXIST, "Entity group does not exist", NULL);
    if (r->translatedGroup == groupId) r->translatedGroup = -1;
    *g = r->groups[--r->numGroups];
    return OK;
}

static int addToGroup(Renderer *r, int placeholder, int groupId, uint32_t n, const ModelEntityId *ids, int32_t *results)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    Group *g = findGroup(r, groupId);
    if (!g) return fail(GROUP_DOES_NOT_EXIST, "Entity group does not exist", NULL);
    int overall = OK;
    for (uint32_t i = 0; i < n; i++) {
        int exists = placeholder ? findPlaceholderInstance(r, ids[i].modelId, ids[i].instanceId) >= 0
                                 : findInstance(r, ids[i].modelId, ids[i].instanceId) >= 0;
        int result = OK;
        if (!exists) result = fail(INSTANCE_DOES_NOT_EXIST, "Instance does not exist", NULL);
        else if (findMember(g, placeholder, ids[i]) >= 0) result = fail(INSTANCE_ALREADY_EXISTS, "Instance already in the group", NULL);
        else if (g->numMembers == MAX_ITEMS) result = fail(GENERIC_ERROR, "Too many group members", NULL);
        else g->members[g->numMembers++] = (GroupMember){ ids[i], placeholder };
        if (results) results[i] = result;
        if (result != OK) overall = result;
    }
    return overall;
}

static int removeFromGroup(Renderer *r, int placeholder, int groupId, uint32_t n, const ModelEntityId *ids, int32_t *results)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    Group *g = findGroup(r, groupId);
    if (!g) return fail(GROUP_DOES_NOT_EXIST, "Entity group does not exist", NULL);
    int overall = OK;
    for (uint32_t i = 0; i < n; i++) {
        int m = findMember(g, placeholder, ids[i]), result = OK;
        if (m < 0) result = fail(INSTANCE_DOES_NOT_EXIST, "Instance is not in the group", NULL);
        else g->members[m] = g->members[--g->numMembers];
        if (results) results[i] = result;
        if (result != OK) overall = result;
    }
    return overall;
}

EXPORT int Eltador_AddModelInstancesToEntityGroup(Renderer *r, int groupId, uint32_t n, const ModelEntityId *ids, int32_t *results)
{
    return addToGroup(r, 0, groupId, n, ids, results);
}

EXPORT int Eltador_RemoveModelInstancesFromEntityGroup(Renderer *r, int groupId, uint32_t n, const ModelEntityId *ids, int32_t *results)
{
    return removeFromGroup(r, 0, groupId, n, ids, results);
}

EXPORT int Eltador_AddPlaceholderInstancesToEntityGroup(Renderer *r, int groupId, uint32_t n, const ModelEntityId *ids, int32_t *results)
{
    return addToGroup(r, 1, groupId, n, ids, results);
}

EXPORT int Eltador_RemovePlaceholderInstancesFromEntityGroup(Renderer *r, int groupId, uint32_t n, const ModelEntityId *ids, int32_t *results)
{
    return removeFromGroup(r, 1, groupId, n, ids, results);
}

/* World bounds of a model's bounds under a column major 4x4 (or 3x3 plus translation) transform. */
static void growBounds(BoundingBox *box, int *empty, const Model *m, const float *rotation, int stride, const float *translation)
{
    for (int corner = 0; corner < 8; corner++) {
        float local[3] = { corner & 1 ? m->max[0] : m->min[0], corner & 2 ? m->max[1] : m->min[1], corner & 4 ? m->max[2] : m->min[2] };
        float world[3];
        for (int row = 0; row < 3; row++)
            world[row] = rotation[row] * local[0] + rotation[stride + row] * local[1] + rotation[2 * stride + row] * local[2] + translation[row];
        float *lo = &box->min.x, *hi = &box->max.x;
        for (int k = 0; k < 3; k++) {
            if (*empty || world[k] < lo[k]) lo[k] = world[k];
            if (*empty || world[k] > hi[k]) hi[k] = world[k];
        }
        *empty = 0;
    }
}

/* Hands the group's world bounding box to the callback at once. */
EXPORT int Eltador_GetEntityGroupBoundingBox(Renderer *r, int groupId, BoundingBoxProc callback)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    Group *g = findGroup(r, groupId);
    if (!g) return fail(GROUP_DOES_NOT_EXIST, "Entity group does not exist", NULL);
    if (g->numMembers == 0) return fail(GROUP_EMPTY, "Entity group is empty", NULL);
    BoundingBox box = { { 0, 0, 0 }, { 0, 0, 0 } };
    int empty = 1;
    for (int i = 0; i < g->numMembers; i++) {
        ModelEntityId id = g->members[i].id;
        if (g->members[i].placeholder) {
            int p = findPlaceholderInstance(r, id.modelId, id.instanceId);
            Model *m = findPlaceholder(r, id.modelId);
            if (p >= 0 && m) growBounds(&box, &empty, m, r->placeholderInstances[p].transformation.rotationScale, 3, r->placeholderInstances[p].transformation.translation);
        } else {
            int p = findInstance(r, id.modelId, id.instanceId);
            Model *m = findModel(r, id.modelId);
            if (p >= 0 && m) growBounds(&box, &empty, m, r->instances[p].m, 4, &r->instances[p].m[12]);
        }
    }
    if (callback) callback(groupId, box);
    return OK;
}

/* ---- placeholders ---- */

/* PlaceholderGeometryParams: VertexBuffer (vec3), VertexBufferSize, NormalBuffer, NormalBufferSize, IndexBuffer, IndexBufferSize. */
typedef struct {
    const float *vertexBuffer; uint64_t vertexBufferSize;
    const float *normalBuffer; uint64_t normalBufferSize;
    const int32_t *indexBuffer; uint64_t indexBufferSize;
} PlaceholderGeometryParams;

/* PlaceholderInstanceParams starts with the transformation; the colours that follow are not kept. */
typedef struct { PlaceholderTransformation transformation; float diffuse[4], ambient[4]; } PlaceholderInstanceParams;

EXPORT int Eltador_CreatePlaceholderModel(Renderer *r, uint32_t placeholderId, const PlaceholderGeometryParams *p)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!p) return fail(INVALID_PARAMETER, "No placeholder geometry", NULL);
    if (findPlaceholder(r, placeholderId)) return fail(MODEL_ALREADY_EXISTS, "Placeholder already exists", NULL);
    if (r->numPlaceholders == MAX_ITEMS) return fail(GENERIC_ERROR, "Too many placeholders", NULL);
    r->placeholders[r->numPlaceholders] = (Model){ placeholderId, p->vertexBufferSize, p->indexBufferSize };
    setBounds(&r->placeholders[r->numPlaceholders++], p->vertexBuffer, p->vertexBufferSize);
    return OK;
}

EXPORT int Eltador_RemovePlaceholderModel(Renderer *r, uint32_t placeholderId)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    Model *m = findPlaceholder(r, placeholderId);
    if (!m) return fail(MODEL_DOES_NOT_EXIST, "Placeholder does not exist", NULL);
    for (int i = 0; i < r->numPlaceholderInstances; i++)
        if (r->placeholderInstances[i].placeholder == placeholderId) return fail(MODEL_STILL_IN_USE, "Placeholder still has instances", NULL);
    *m = r->placeholders[--r->numPlaceholders];
    return OK;
}

EXPORT int Eltador_AddPlaceholderInstances(Renderer *r, uint32_t n, const ModelEntityId *ids, const PlaceholderInstanceParams *params, int32_t *results)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    int overall = OK;
    for (uint32_t i = 0; i < n; i++) {
        int result = OK;
        if (!findPlaceholder(r, ids[i].modelId)) result = fail(MODEL_DOES_NOT_EXIST, "Placeholder does not exist", NULL);
        else if (findPlaceholderInstance(r, ids[i].modelId, ids[i].instanceId) >= 0) result = fail(INSTANCE_ALREADY_EXISTS, "Placeholder instance already exists", NULL);
        else if (r->numPlaceholderInstances == MAX_ITEMS) result = fail(GENERIC_ERROR, "Too many placeholder instances", NULL);
        else r->placeholderInstances[r->numPlaceholderInstances++] = (PlaceholderInstance){ ids[i].modelId, ids[i].instanceId, params[i].transformation };
        if (results) results[i] = result;
        if (result != OK) overall = result;
    }
    return overall;
}

EXPORT int Eltador_RemovePlaceholderInstances(Renderer *r, uint32_t n, const ModelEntityId *ids, int32_t *results)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    int overall = OK;
    for (uint32_t i = 0; i < n; i++) {
        int p = findPlaceholderInstance(r, ids[i].modelId, ids[i].instanceId), result = OK;
        if (p < 0) result = fail(INSTANCE_DOES_NOT_EXIST, "Placeholder instance does not exist", NULL);
        else { r->placeholderInstances[p] = r->placeholderInstances[--r->numPlaceholderInstances]; leaveGroups(r, 1, ids[i]); }
        if (results) results[i] = result;
        if (result != OK) overall = result;
    }
    return overall;
}

EXPORT int Eltador_RemoveAllPlaceholders(Renderer *r)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    for (int i = 0; i < r->numPlaceholderInstances; i++)
        leaveGroups(r, 1, (ModelEntityId){ r->placeholderInstances[i].placeholder, r->placeholderInstances[i].instance });
    r->numPlaceholders = r->numPlaceholderInstances = 0;
    return OK;
}

EXPORT int Eltador_SetMinimalPlaceholderScale(Renderer *r, float minimalScale)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (minimalScale <= 0.0f) return fail(INVALID_PARAMETER, "Minimal placeholder scale must be positive", NULL);
    r->minimalPlaceholderScale = minimalScale;
    return OK;
}

/* ---- callbacks ---- */

static int setCallback(Renderer *r, int slot, void *callback)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    r->callbacks[slot] = (CallbackProc)callback;
    return OK;
}

EXPORT int Eltador_RegisterEntitySelectionStatusChangeCallback(Renderer *r, void *callback) { return setCallback(r, CB_ENTITY_SELECTION, callback); }
EXPORT int Eltador_RegisterAnnotationSelectionChangedCallback(Renderer *r, void *callback) { return setCallback(r, CB_ANNOTATION_SELECTION, callback); }
EXPORT int Eltador_RegisterMovementModeChanged(Renderer *r, void *callback) { return setCallback(r, CB_MOVEMENT_MODE, callback); }
EXPORT int Eltador_SetDateParamsChangedCallback(Renderer *r, void *callback) { return setCallback(r, CB_DATE_PARAMS, callback); }
EXPORT int Eltador_RegisterCameraParamsChanged(Renderer *r, void *callback) { return setCallback(r, CB_CAMERA_PARAMS, callback); }
EXPORT int Eltador_RegisterOnKeyframeCreatedInteractivelyCallback(Renderer *r, void *callback) { return setCallback(r, CB_KEYFRAME_CREATED, callback); }
EXPORT int Eltador_RegisterOnKeyframeEnteredInteractivelyCallback(Renderer *r, void *callback) { return setCallback(r, CB_KEYFRAME_ENTERED, callback); }
EXPORT int Eltador_RegisterInputDeviceChangeCallback(Renderer *r, void *callback) { return setCallback(r, CB_INPUT_DEVICE, callback); }
/* No gamepad: the input device is always the keyboard (EltadorInputDevice.KEYBOARD). */
EXPORT int Eltador_GetInputDevice(Renderer *r, int *inputDevice) { if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL); *inputDevice = 0; return OK; }
EXPORT int Eltador_SetOnAreaSelectionStateChangedCallback(Renderer *r, void *callback) { return setCallback(r, CB_AREA_SELECTION_STATE, callback); }
EXPORT int Eltador_SetOnAreaSelectionChangedCallback(Renderer *r, void *callback) { return setCallback(r, CB_AREA_SELECTION, callback); }
EXPORT int Eltador_SetOnPlaceholderTransformedCallback(Renderer *r, void *callback) { return setCallback(r, CB_PLACEHOLDER_TRANSFORMED, callback); }
EXPORT int Eltador_SetOnPlaceholderTransformationStatusChangedCallback(Renderer *r, void *callback) { return setCallback(r, CB_PLACEHOLDER_TRANSFORMATION_STATUS, callback); }
EXPORT int Eltador_SetOnPlaceholderPlacedCallback(Renderer *r, void *callback) { return setCallback(r, CB_PLACEHOLDER_PLACED, callback); }
EXPORT int Eltador_SetGroupTranslationCallback(Renderer *r, void *callback) { return setCallback(r, CB_GROUP_TRANSLATION, callback); }

/* One subscription per entity type and group (which may be created later); a null callback ends it. */
EXPORT int Eltador_SetOnEntityInteractionCallback(Renderer *r, int entityType, int groupId, uint32_t eventMask, EntityInteractionProc callback)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    int i = 0;
    while (i < r->numInteractions && (r->interactions[i].entityType != entityType || r->interactions[i].groupId != groupId)) i++;
    if (!callback) {
        if (i < r->numInteractions) r->interactions[i] = r->interactions[--r->numInteractions];
        return OK;
    }
    if (i == MAX_GROUPS) return fail(GENERIC_ERROR, "Too many interaction callbacks", NULL);
    if (i == r->numInteractions) r->numInteractions++;
    r->interactions[i] = (InteractionSubscription){ entityType, groupId, eventMask, callback };
    return OK;
}

/* bool parameters arrive as 4 byte values (the default marshalling of bool). */
EXPORT int Eltador_SetConsoleEnabled(Renderer *r, int32_t enableConsole)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    r->consoleEnabled = enableConsole != 0;
    return OK;
}

EXPORT int Eltador_SetSelectionModeEnabled(Renderer *r, int32_t enabled)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    r->selectionModeEnabled = enabled != 0;
    return OK;
}

EXPORT int Eltador_GetSelectionModeEnabled(Renderer *r, int32_t *enabled)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!enabled) return fail(INVALID_PARAMETER, "No target", NULL);
    *enabled = r->selectionModeEnabled;
    return OK;
}

/* ---- group translation ---- */

EXPORT int Eltador_EnterGroupTranslationMode(Renderer *r, int groupId)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!findGroup(r, groupId)) return fail(GROUP_DOES_NOT_EXIST, "Entity group does not exist", NULL);
    r->translatedGroup = groupId;
    return OK;
}

static int endGroupTranslation(Renderer *r)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (r->translatedGroup < 0) return fail(INVALID_STATE, "Not in group translation mode", NULL);
    r->translatedGroup = -1;
    return OK;
}

EXPORT int Eltador_LeaveGroupTranslationMode(Renderer *r) { return endGroupTranslation(r); }
EXPORT int Eltador_CancelGroupTranslation(Renderer *r) { return endGroupTranslation(r); }

EXPORT int Eltador_SetGroupTranslationDirection(Renderer *r, int direction)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    r->groupTranslationDirection = direction;
    return OK;
}

EXPORT int Eltador_ShowGroupRotationMarker(Renderer *r, Vec3 rotationPivot)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    r->rotationMarkerShown = 1;
    memcpy(r->rotationPivot, &rotationPivot, sizeof r->rotationPivot);
    return OK;
}

EXPORT int Eltador_HideGroupRotationMarker(Renderer *r)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    r->rotationMarkerShown = 0;
    return OK;
}

/* ---- video path ---- */

/* The stand-in has no keyframe editing, so its path holds no keyframes. */
EXPORT int Eltador_GetVideoPathKeyframeCount(Renderer *r, uint32_t *keyframeCount)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!keyframeCount) return fail(INVALID_PARAMETER, "No target", NULL);
    *keyframeCount = 0;
    return OK;
}

/* No keyframe can be entered without keyframe editing, so there is never one to leave. */
EXPORT int Eltador_LeaveKeyframe(Renderer *r)
{
    return r ? OK : fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
}

EXPORT int Eltador_SetVideopath(Renderer *r, const unsigned char *serializedVideopath, int bytesCount)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (bytesCount < 0 || (bytesCount > 0 && !serializedVideopath)) return fail(INVALID_PARAMETER, "No video path", NULL);
    free(r->videoPath);
    r->videoPath = bytesCount > 0 ? malloc((size_t)bytesCount) : NULL;
    if (bytesCount > 0) memcpy(r->videoPath, serializedVideopath, (size_t)bytesCount);
    r->videoPathSize = bytesCount;
    return OK;
}

/* The copy is allocated with malloc: the managed marshaller frees an out array with free. */
EXPORT int Eltador_GetVideopath(Renderer *r, unsigned char **serializedVideopath, int *bytesCount)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!serializedVideopath || !bytesCount) return fail(INVALID_PARAMETER, "No target", NULL);
    *serializedVideopath = r->videoPathSize > 0 ? malloc((size_t)r->videoPathSize) : NULL;
    if (r->videoPathSize > 0) memcpy(*serializedVideopath, r->videoPath, (size_t)r->videoPathSize);
    *bytesCount = r->videoPathSize;
    return OK;
}

/* ---- footprints ---- */

/* The outline seen from above (z is up) of every model instance: its bounds' rectangle, one closed
   path of four vertices each, handed to the callback at once. */
EXPORT int Eltador_RequestFootprintPaths(Renderer *r, FootprintPathsProc callback, void *customData)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!callback) return fail(INVALID_PARAMETER, "No footprint callback", NULL);
    uint32_t counts[MAX_ITEMS];
    float vertices[MAX_ITEMS * 8];
    uint32_t numPaths = 0;
    for (int i = 0; i < r->numInstances; i++) {
        Model *m = findModel(r, r->instances[i].model);
        if (!m) continue;
        BoundingBox box;
        int empty = 1;
        growBounds(&box, &empty, m, r->instances[i].m, 4, &r->instances[i].m[12]);
        float *v = &vertices[numPaths * 8];
        v[0] = box.min.x; v[1] = box.min.y; v[2] = box.max.x; v[3] = box.min.y;
        v[4] = box.max.x; v[5] = box.max.y; v[6] = box.min.x; v[7] = box.max.y;
        counts[numPaths++] = 4;
    }
    callback(numPaths, counts, numPaths * 4, vertices, customData);
    return OK;
}

/* ---- utilities ---- */

/* Kind of a bump texture. Uncompressed 24/32 bit BMP files are judged by their pixels: a normal
   map's mean colour is blue with red and green around the middle, a bump map is grey. Other
   formats are judged by the usual name suffixes; an unreadable file is UNDEFINED. */
static int bumpKindFromPixels(const unsigned char *data, size_t size)
{
    if (size < 54 || data[0] != 'B' || data[1] != 'M') return BUMP_UNDEFINED;
    uint32_t offset = data[10] | data[11] << 8 | data[12] << 16 | (uint32_t)data[13] << 24;
    int32_t width = data[18] | data[19] << 8 | data[20] << 16 | (int32_t)data[21] << 24;
    int32_t height = data[22] | data[23] << 8 | data[24] << 16 | (int32_t)data[25] << 24;
    int bits = data[28] | data[29] << 8, compression = data[30];
    if ((bits != 24 && bits != 32) || compression != 0 || width <= 0 || height == 0) return BUMP_UNDEFINED;
    if (height < 0) height = -height;
    size_t stride = ((size_t)width * (bits / 8) + 3) & ~(size_t)3;
    if (offset + stride * (size_t)height > size) return BUMP_UNDEFINED;
    double sum[3] = { 0, 0, 0 }, grey = 0;
    for (int32_t y = 0; y < height; y++)
        for (int32_t x = 0; x < width; x++) {
            const unsigned char *px = data + offset + y * stride + x * (bits / 8); /* blue, green, red */
            for (int k = 0; k < 3; k++) sum[k] += px[k];
            grey += abs(px[0] - px[1]) + abs(px[1] - px[2]);
        }
    double n = (double)width * height, blue = sum[0] / n, green = sum[1] / n, red = sum[2] / n;
    if (grey / n < 6.0) return BUMP_BUMP;
    if (blue > 180 && red > 96 && red < 160 && green > 96 && green < 160) return BUMP_NORMAL;
    return BUMP_UNDEFINED;
}

static int bumpKindFromName(const char *name)
{
    char lower[NAME_LEN * 4];
    size_t n = 0;
    for (; name[n] && n + 1 < sizeof lower; n++) lower[n] = (char)((name[n] >= 'A' && name[n] <= 'Z') ? name[n] + 32 : name[n]);
    lower[n] = 0;
    const char *base = strrchr(lower, '/');
    base = base ? base + 1 : lower;
    if (strstr(base, "normal") || strstr(base, "_nrm") || strstr(base, "_nor")) return BUMP_NORMAL;
    if (strstr(base, "disp") || strstr(base, "height")) return BUMP_DISPLACEMENT;
    return BUMP_BUMP;
}

EXPORT int Eltador_DetectBumpMapType(const uint16_t *filename)
{
    char path[NAME_LEN * 4];
    copyUtf16(path, sizeof path, filename);
    FILE *file = fopen(path, "rb");
    if (!file) return BUMP_UNDEFINED;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    fseek(file, 0, SEEK_SET);
    unsigned char *data = size > 0 ? malloc((size_t)size) : NULL;
    size_t read = data ? fread(data, 1, (size_t)size, file) : 0;
    fclose(file);
    int kind = BUMP_UNDEFINED;
    if (size > 0 && read == (size_t)size) {
        kind = bumpKindFromPixels(data, read);
        if (kind == BUMP_UNDEFINED && !(read >= 2 && data[0] == 'B' && data[1] == 'M')) kind = bumpKindFromName(path);
    }
    free(data);
    return kind;
}

EXPORT int Eltador_DetectBumpMapTypeFromBuffer(const unsigned char *imageBytes, int bytesCount, const uint16_t *mimeType)
{
    (void)mimeType;
    if (!imageBytes || bytesCount <= 0) return BUMP_UNDEFINED;
    return bumpKindFromPixels(imageBytes, (size_t)bytesCount);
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

/* How many models, instances, materials and lights the renderer holds. */
EXPORT int StandIn_GetCounts(Renderer *r, int *models, int *instances, int *materials, int *lights)
{
    if (!r) return ENGINE_NOT_INITIALIZED;
    *models = r->numModels;
    *instances = r->numInstances;
    *materials = r->numMaterials;
    *lights = r->numLights;
    return OK;
}

/* Members of an entity group, -1 when there is no such group. */
EXPORT int StandIn_GetEntityGroupSize(Renderer *r, int groupId)
{
    Group *g = r ? findGroup(r, groupId) : NULL;
    return g ? g->numMembers : -1;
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
    if (r->callbacks[CB_CAMERA_PARAMS]) ((CameraParamsProc)r->callbacks[CB_CAMERA_PARAMS])(c);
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

/* Takes over the whole date: sun mode, date, time zone, geo-position and sun vector. */
EXPORT int Eltador_SetFullDate(Renderer *r, const TimeData *timeData)
{
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!timeData) return fail(INVALID_PARAMETER, "No date", NULL);
    r->date = *timeData;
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

/* The stand-in renders nothing: a capture writes a 1x1 PNG where the image would go (a JPEG where the
   file name asks for one), reports full progress and finishes at once. */
static const unsigned char placeholderPng[] = {
    0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
    0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x06, 0x00, 0x00, 0x00, 0x1F, 0x15, 0xC4,
    0x89, 0x00, 0x00, 0x00, 0x0B, 0x49, 0x44, 0x41, 0x54, 0x78, 0xDA, 0x63, 0x60, 0x00, 0x02, 0x00,
    0x00, 0x05, 0x00, 0x01, 0xE9, 0xFA, 0xDC, 0xD8, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44,
    0xAE, 0x42, 0x60, 0x82
};

typedef struct { FILE *file; unsigned bits; int count; } BitWriter;

static void putBits(BitWriter *w, unsigned value, int count)
{
    while (count-- > 0) {
        w->bits = (w->bits << 1) | ((value >> count) & 1);
        if (++w->count == 8) {
            fputc((int)w->bits, w->file);
            if (w->bits == 0xFF) fputc(0, w->file); /* byte stuffing */
            w->bits = 0;
            w->count = 0;
        }
    }
}

/* A baseline JPEG at the camera's resolution, one grey component, the empty frame light grey: every 8x8
   block holds only its DC value (quantized by 1), the first coded in full and the rest as unchanged, each
   closed by end-of-block. The Huffman tables hold just these codes: DC "0" = unchanged, "10" = category
   10; AC "0" = end of block. */
static void writeJpeg(FILE *file, const CameraParams *camera)
{
    static const unsigned char head[] = {
        0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 'J', 'F', 'I', 'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 };
    static const unsigned char tables[] = {
        0xFF, 0xC4, 0x00, 0x15, 0x00, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 10,
        0xFF, 0xC4, 0x00, 0x14, 0x10, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0x00,
        0xFF, 0xDA, 0x00, 0x08, 1, 1, 0x00, 0, 63, 0 };
    unsigned width = camera->resolution[0], height = camera->resolution[1];
    unsigned char frame[] = { 0xFF, 0xC0, 0x00, 0x0B, 8, (unsigned char)(height >> 8), (unsigned char)height,
                              (unsigned char)(width >> 8), (unsigned char)width, 1, 1, 0x11, 0 };
    BitWriter w = { file, 0, 0 };
    fwrite(head, 1, sizeof head, file);
    fputc(0xFF, file); fputc(0xDB, file); fputc(0x00, file); fputc(0x43, file); fputc(0, file);
    for (int i = 0; i < 64; i++) fputc(1, file);
    fwrite(frame, 1, sizeof frame, file);
    fwrite(tables, 1, sizeof tables, file);
    unsigned long blocks = (unsigned long)((width + 7) / 8) * ((height + 7) / 8);
    for (unsigned long b = 0; b < blocks; b++) {
        if (b == 0) { putBits(&w, 2, 2); putBits(&w, 8 * (192 - 128), 10); } /* grey 192 */
        else putBits(&w, 0, 1);
        putBits(&w, 0, 1);
    }
    if (w.count) putBits(&w, 0xFF, 8 - w.count);
    fputc(0xFF, file); fputc(0xD9, file);
}

static int isJpegName(const char *path)
{
    size_t n = strlen(path);
    return (n > 4 && !strcmp(path + n - 4, ".jpg")) || (n > 5 && !strcmp(path + n - 5, ".jpeg"));
}

static int capture(Renderer *r, const uint16_t *fileName, ResultProc onFinished, ProgressProc onUpdate)
{
    char path[NAME_LEN * 4];
    if (!r) return fail(ENGINE_NOT_INITIALIZED, "No renderer", NULL);
    if (!fileName || !*fileName) return fail(INVALID_PARAMETER, "No capture file name", NULL);
    copyUtf16(path, sizeof path, fileName);
    FILE *file = fopen(path, "wb");
    if (!file) return fail(IO_ERROR, "Cannot write capture file", path);
    if (isJpegName(path)) writeJpeg(file, &r->camera);
    else fwrite(placeholderPng, 1, sizeof placeholderPng, file);
    int failed = ferror(file);
    fclose(file);
    if (failed) return fail(IO_ERROR, "Cannot write capture file", path);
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
