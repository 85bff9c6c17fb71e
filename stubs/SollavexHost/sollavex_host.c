/*
 * Stands in for the native Sollavex host library EltadorSollavexPluginHost{year} that the Sollavex
 * plug-in (Eltador.Sollavex.Plugin) binds at run time through IHostApi (025's DynamicMarshalBuilder:
 * one cdecl export per IHostApi method, looked up by the method's name). Sollavex is not rebuilt:
 * this plain library holds one document model in memory (documents, layers, materials, views,
 * embedded data, undo steps, message boxes) that a host example fills through the StandIn_
 * functions, keeps every callback the plug-in registers, and drives them as the host would: tool
 * list/modes/execution, document and list-changed events, and one render queue change block that
 * sends the document's objects to a registered render queue (VgsDelegateContainer).
 * Strings the plug-in reads as BStr are built as BSTRs (4-byte byte count before UTF-16 text);
 * LPWStr strings are UTF-16. Struct layouts mirror the managed marshaling structs field by field.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_ITEMS 256

typedef uint16_t wchar16;
/* Aligned as a Windows GUID (and .NET Guid) is: 4 bytes. */
typedef struct { uint8_t b[16]; } __attribute__((aligned(4))) guid_t;

/* ---- strings ------------------------------------------------------------------------------ */

static size_t wlen(const wchar16 *s) { size_t n = 0; if (s) while (s[n]) n++; return n; }

static wchar16 *wdup(const wchar16 *s)
{
    size_t n = wlen(s);
    wchar16 *d = malloc((n + 1) * sizeof(wchar16));
    if (s) memcpy(d, s, n * sizeof(wchar16));
    d[n] = 0;
    return d;
}

static wchar16 *wfrom_utf8(const char *s)
{
    size_t n = s ? strlen(s) : 0, j = 0;
    wchar16 *d = malloc((n + 1) * sizeof(wchar16));
    for (size_t i = 0; i < n; i++) d[j++] = (unsigned char)s[i]; /* ASCII/Latin-1 is enough here */
    d[j] = 0;
    return d;
}

static void wto_utf8(const wchar16 *s, char *out, size_t size)
{
    size_t i = 0;
    for (; s && s[i] && i + 1 < size; i++) out[i] = s[i] < 128 ? (char)s[i] : '?';
    if (size) out[i] = 0;
}

/* A BSTR: byte count, UTF-16 text, terminator; the pointer points at the text. */
static wchar16 *bstr_alloc(const wchar16 *s)
{
    size_t n = wlen(s);
    uint8_t *block = malloc(4 + (n + 1) * sizeof(wchar16));
    *(uint32_t *)block = (uint32_t)(n * sizeof(wchar16));
    wchar16 *text = (wchar16 *)(block + 4);
    if (n) memcpy(text, s, n * sizeof(wchar16));
    text[n] = 0;
    return text;
}

static void bstr_free(wchar16 *s) { if (s) free((uint8_t *)s - 4); }

/* ---- managed marshaling structs ---------------------------------------------------------- */

typedef struct { int32_t id; uint8_t is_active; wchar16 *filepath; } document_t;               /* Api.Marshaling.Document */
typedef struct { guid_t id; wchar16 *scope; uint32_t tag_type; } data_object_identifier_t;     /* DataObjectIdentifier */
typedef struct { uint8_t is_deleted; int64_t timestamp; uint8_t is_shared; guid_t object_id; } data_object_metadata_t;
typedef struct { data_object_identifier_t id; data_object_metadata_t metadata; } data_object_entry_t;
typedef struct { guid_t object_id; int32_t layer_type; uint8_t is_active_layer; int32_t visibility; double elevation; } layer_t;
typedef struct { double latitude_deg, longitude_deg, north_angle_deg; } geo_location_t;
typedef struct { uint8_t r, g, b, a; } color_t;
typedef struct { void *data; int32_t size; int32_t encoding; } raw_file_content_image_t;
typedef struct { int32_t type; color_t color; int32_t color_filter_type; double brightness; raw_file_content_image_t image; } color_shader_t;
typedef struct { uint8_t has_value, is_inverted; double brightness; uint8_t use_explicit; double transformation[9]; } texture_parameters_t;
typedef struct {
    int32_t type; uint8_t is_double_sided;
    texture_parameters_t diffuse_tp; color_t diffuse_color; double image_fade; wchar16 *video_file_path;
    texture_parameters_t bump_tp; double bump_amount; double normal_map_intensity; int32_t bump_map_type;
    color_t emissive_color; double emissive_strength;
    texture_parameters_t roughness_tp; double roughness, metallic, specular;
    texture_parameters_t mask_tp; color_t tint_color; double opacity, index_of_refraction; uint8_t is_solid_glass;
    color_t water_color; uint8_t override_wind_settings; float wind_intensity, wind_direction_angle, wave_height, wave_scale, caustics_intensity;
    double grass_height, grass_height_variation;
} eltador_material_t;                                                                           /* Api.Marshaling.EltadorMaterial */
typedef struct { int32_t id; size_t content_hash; wchar16 *name; color_shader_t color_shader; eltador_material_t attached; uint8_t has_attached; } material_entry_t;
typedef struct { int32_t type; double reflection, blurriness, roughness, brightness; raw_file_content_image_t image; } reflectivity_shader_t;
typedef struct { int32_t type; color_t color; double brightness, opacity, transmission, refraction; raw_file_content_image_t image; } transparency_shader_t;
typedef struct { int32_t type; double bump_strength; raw_file_content_image_t image; } bump_shader_t;
typedef struct { int32_t id; wchar16 *name; color_shader_t color; reflectivity_shader_t reflectivity; transparency_shader_t transparency; bump_shader_t bump; } native_material_t;
typedef struct { raw_file_content_image_t diffuse, bump, roughness, mask; } material_attached_images_t;
typedef struct { guid_t id; wchar16 *name; float *vertices; int32_t vertices_size; int32_t *triangle_indices; int32_t triangle_indices_size; int32_t source_type; } placeable_asset_t;
typedef struct { int32_t scale_method; double symmetric, x, y, z, height; } asset_scaling_data_t;
typedef struct { double m[16]; } dmat4_t;
typedef struct { int32_t id; wchar16 *name; } view_entry_t;                                    /* Models.ViewEntry */
typedef struct { double view_matrix[12]; int32_t projection; double perspective_distance; double clip_rect[4]; } view_data_t; /* Models.ViewData */

/* Render queue (NativeRenderQueueApi / VgsDelegates) */
typedef struct { uint64_t total, completed; } event_metadata_t;
typedef struct { uint64_t size; void *data; } span_t;
typedef struct { int32_t data_type; uint8_t auto_rotate; } object_proxy_data_t;
typedef struct { object_proxy_data_t value; uint8_t has_value; } optional_proxy_t;
typedef struct { int32_t width, height, channels, data_type; void *buffer; } raw_bitmap_image_t;
typedef struct { double position[3], forward[3], up[3], view_plane[2], view_plane_distance; } camera_t;

typedef void (*metadata_cb)(const event_metadata_t *);
typedef void (*metadata_id_cb)(const event_metadata_t *, const guid_t *);
typedef struct {
    metadata_cb on_listener_setup, on_listener_setdown;
    void (*on_camera_modify)(const event_metadata_t *, const camera_t *);
    metadata_id_cb on_change_block_begin, on_change_block_end;
    void *on_heliodon_add; metadata_id_cb on_heliodon_remove;
    void *on_asset_add, *on_asset_modify, *on_asset_remove;
    metadata_id_cb on_light_add; void *on_light_modify_spot, *on_light_modify_point, *on_light_modify_mesh, *on_light_modify_ies; metadata_id_cb on_light_remove;
    void (*on_material_add)(const event_metadata_t *, const guid_t *, const span_t *, native_material_t *, eltador_material_t *, material_attached_images_t *);
    void (*on_material_modify)(const event_metadata_t *, const guid_t *, const double color[4], uint8_t, uint8_t,
                               const raw_bitmap_image_t *, const raw_bitmap_image_t *, const raw_bitmap_image_t *, double,
                               const raw_bitmap_image_t *, double, double);
    metadata_id_cb on_material_remove;
    void (*on_object_add)(const event_metadata_t *, const guid_t *, const guid_t *, const optional_proxy_t *);
    void (*on_object_modify_material)(const event_metadata_t *, const guid_t *, const span_t *);
    void (*on_object_modify_transform)(const event_metadata_t *, const guid_t *, const dmat4_t *);
    metadata_id_cb on_object_remove;
    metadata_id_cb on_tessellation_add, on_tessellation_modify_begin;
    void (*on_tessellation_modify_subpart)(const event_metadata_t *, const guid_t *, const span_t *, const span_t *, const span_t *, const span_t *);
    metadata_id_cb on_tessellation_modify_end, on_tessellation_remove;
} vgs_delegates_t;                                                                              /* VgsDelegateContainer */

/* Callback containers and single callbacks */
typedef void (*parameterless_cb)(void);
typedef struct { wchar16 *(*get_localized_string)(const wchar16 *); wchar16 *(*get_language)(void); } localization_delegates_t;
typedef struct { parameterless_cb on_shutdown, on_after_pending_updates, on_edit, on_doc_post_refreshed; } application_delegates_t;
typedef struct { parameterless_cb on_end_placement; void (*on_asset_placed)(guid_t, int32_t); } asset_delegates_t;
typedef struct { parameterless_cb on_list_changed, on_external_list_changed, on_content_changed; } material_delegates_t;
typedef struct { parameterless_cb on_layers_changed; } layer_delegates_t;
typedef void (*tool_ids_callback)(void *env, const guid_t *ids, size_t count);
typedef void (*tool_callback)(void *env, const void *tool);
typedef void (*tool_modes_callback)(void *env, const void *modes, size_t count);
typedef void (*get_tool_ids_fn)(void *env, tool_ids_callback cb);
typedef void (*get_tool_fn)(guid_t id, void *env, tool_callback cb);
typedef void (*get_tool_modes_fn)(guid_t id, void *env, tool_modes_callback cb);
typedef void (*on_tool_execute_fn)(guid_t id);
typedef void (*on_tool_mode_execute_fn)(guid_t id, size_t group, size_t new_mode, size_t old_mode);
typedef void (*log_method_fn)(int32_t level, wchar16 **messages, size_t count);

/* ---- state ------------------------------------------------------------------------------- */

typedef struct { int32_t id; uint8_t active; wchar16 *path; } doc_t;
typedef struct { guid_t object_id; data_object_identifier_t id; wchar16 *scope; int64_t timestamp; uint8_t shared, deleted; uint8_t *data; size_t size; } embedded_t;
typedef struct { int32_t id; wchar16 *name; double r, g, b; } material_t;
typedef struct { int32_t id; wchar16 *name; view_data_t data; } view_t;
typedef struct { guid_t id; int used; vgs_delegates_t d; int32_t view_pane; } vgs_t;

static int32_t g_year = 2024, g_sdk = 1, g_cad = 29;
static doc_t g_docs[MAX_ITEMS]; static int g_doc_count;
static embedded_t g_embedded[MAX_ITEMS]; static int g_embedded_count; static int g_embedded_reads, g_view_list_reads;
static layer_t g_layers[MAX_ITEMS]; static int g_layer_count;
static material_t g_materials[MAX_ITEMS]; static int g_material_count;
static view_t g_views[MAX_ITEMS]; static int g_view_count; static int g_active_view;
static vgs_t g_vgs[8];
static int32_t g_pause_reason; static int g_question_answer = 1; static double g_lowest_elevation;
static int g_undo_steps; static char g_last_message[1024]; static char g_last_undo[256];
static int g_has_geolocation; static geo_location_t g_geolocation;

static void (*g_on_document_event)(int32_t);
static localization_delegates_t g_localization; static int g_has_localization;
static application_delegates_t g_app; static asset_delegates_t g_asset; static material_delegates_t g_material_events;
static layer_delegates_t g_layer_events; static parameterless_cb g_view_events; static void (*g_multi_view)(int32_t, int32_t);
static get_tool_ids_fn g_get_tool_ids; static get_tool_fn g_get_tool; static get_tool_modes_fn g_get_tool_modes;
static on_tool_execute_fn g_on_tool_execute; static on_tool_mode_execute_fn g_on_tool_mode_execute;
static log_method_fn g_log; static int32_t g_log_level;
static guid_t g_refreshed_tools[MAX_ITEMS]; static int g_refresh_count;

static int guid_eq(const guid_t *a, const guid_t *b) { return memcmp(a, b, sizeof(guid_t)) == 0; }

static guid_t guid_from_int(uint32_t n, uint8_t kind)
{
    guid_t g; memset(&g, 0, sizeof g);
    memcpy(g.b, &n, sizeof n); g.b[15] = kind; g.b[8] = 0x80;
    return g;
}

/* ---- versions, localization, log --------------------------------------------------------- */

EXPORT int32_t GetSdkVersion(void) { return g_sdk; }
EXPORT int32_t GetCadVersion(void) { return g_cad; }
EXPORT int32_t GetCadYear(void) { return g_year; }
EXPORT void RegisterLocalization(localization_delegates_t d) { g_localization = d; g_has_localization = 1; }
EXPORT void UnregisterLocalization(void) { g_has_localization = 0; }
EXPORT void RegisterLogMethod(log_method_fn cb) { g_log = cb; }
EXPORT void SetLogLevel(int32_t level) { g_log_level = level; }

/* ---- documents and application events ---------------------------------------------------- */

EXPORT void RegisterOnDocumentEvent(void (*cb)(int32_t)) { g_on_document_event = cb; }
EXPORT void UnregisterOnDocumentEvent(void) { g_on_document_event = NULL; }

EXPORT void GetAllDocuments(void (*receive)(document_t))
{
    for (int i = 0; i < g_doc_count; i++) {
        document_t d = { g_docs[i].id, g_docs[i].active, bstr_alloc(g_docs[i].path) };
        receive(d);
        bstr_free(d.filepath);
    }
}

EXPORT void RegisterApplicationEvents(application_delegates_t d) { g_app = d; }
EXPORT void UnregisterApplicationEvents(void) { memset(&g_app, 0, sizeof g_app); }

/* ---- toolbar ----------------------------------------------------------------------------- */

EXPORT void RegisterGetToolIds(get_tool_ids_fn f) { g_get_tool_ids = f; }
EXPORT void RegisterGetTool(get_tool_fn f) { g_get_tool = f; }
EXPORT void RegisterGetToolModes(get_tool_modes_fn f) { g_get_tool_modes = f; }
EXPORT void RegisterOnToolModeExecute(on_tool_mode_execute_fn f) { g_on_tool_mode_execute = f; }
EXPORT void RegisterOnToolExecute(on_tool_execute_fn f) { g_on_tool_execute = f; }
EXPORT void ExecuteToolRefresh(guid_t id) { if (g_refresh_count < MAX_ITEMS) g_refreshed_tools[g_refresh_count++] = id; }

/* ---- embedded data ----------------------------------------------------------------------- */

static embedded_t *find_embedded(guid_t object_id)
{
    for (int i = 0; i < g_embedded_count; i++) if (guid_eq(&g_embedded[i].object_id, &object_id)) return &g_embedded[i];
    return NULL;
}

static void store_bytes(embedded_t *e, const uint8_t *data, size_t size)
{
    free(e->data);
    e->data = malloc(size ? size : 1);
    if (size) memcpy(e->data, data, size);
    e->size = size;
}

static embedded_t *new_embedded(const data_object_identifier_t *id)
{
    if (g_embedded_count >= MAX_ITEMS) return NULL;
    embedded_t *e = &g_embedded[g_embedded_count];
    memset(e, 0, sizeof *e);
    e->object_id = guid_from_int((uint32_t)++g_embedded_count, 0xED);
    e->id = *id;
    e->scope = wdup(id->scope);
    e->id.scope = e->scope;
    return e;
}

EXPORT void ReadAllEmbeddedDataEntries(uint32_t tag, void (*receive)(data_object_entry_t))
{
    for (int i = 0; i < g_embedded_count; i++) {
        embedded_t *e = &g_embedded[i];
        if (e->id.tag_type != tag) continue;
        data_object_entry_t entry;
        memset(&entry, 0, sizeof entry);
        entry.id = e->id;
        entry.metadata.is_deleted = e->deleted;
        entry.metadata.timestamp = e->timestamp;
        entry.metadata.is_shared = e->shared;
        entry.metadata.object_id = e->object_id;
        receive(entry);
    }
}

static void read_embedded(guid_t object_id, int shared, void (*receive)(uint8_t *, size_t))
{
    embedded_t *e = find_embedded(object_id);
    if (e && e->shared == shared) { receive(e->data, e->size); g_embedded_reads++; }
}

EXPORT void ReadLocalEmbeddedData(guid_t object_id, void (*receive)(uint8_t *, size_t)) { read_embedded(object_id, 0, receive); }
EXPORT void ReadSharedEmbeddedData(guid_t object_id, void (*receive)(uint8_t *, size_t)) { read_embedded(object_id, 1, receive); }

EXPORT void DeleteEmbeddedData(guid_t object_id)
{
    for (int i = 0; i < g_embedded_count; i++) {
        if (!guid_eq(&g_embedded[i].object_id, &object_id)) continue;
        free(g_embedded[i].data); free(g_embedded[i].scope);
        g_embedded[i] = g_embedded[--g_embedded_count];
        return;
    }
}

EXPORT void CreateLocalEmbeddedData(data_object_identifier_t id, const uint8_t *data, size_t size)
{
    embedded_t *e = new_embedded(&id);
    if (e) store_bytes(e, data, size);
}

EXPORT void CreateSharedEmbeddedData(data_object_entry_t entry, const uint8_t *data, size_t size)
{
    embedded_t *e = new_embedded(&entry.id);
    if (!e) return;
    e->shared = 1; e->deleted = entry.metadata.is_deleted; e->timestamp = entry.metadata.timestamp;
    store_bytes(e, data, size);
}

EXPORT void ModifySharedEmbeddedData(data_object_entry_t entry, const uint8_t *data, size_t size)
{
    embedded_t *e = find_embedded(entry.metadata.object_id);
    if (!e) { CreateSharedEmbeddedData(entry, data, size); return; }
    e->deleted = entry.metadata.is_deleted; e->timestamp = entry.metadata.timestamp;
    store_bytes(e, data, size);
}

/* ---- camera, live sync, geolocation, layers ---------------------------------------------- */

EXPORT void SetupInitialCamera(void) { }
EXPORT int32_t ShouldPauseLiveSync(void) { return g_pause_reason; }

EXPORT uint8_t TryGetGeoLocation(geo_location_t *out)
{
    if (!g_has_geolocation) return 0;
    *out = g_geolocation;
    return 1;
}

EXPORT double GetLowestElevation(void) { return g_lowest_elevation; }

EXPORT void GetActiveLayer(layer_t *out)
{
    memset(out, 0, sizeof *out);
    for (int i = 0; i < g_layer_count; i++) if (g_layers[i].is_active_layer) { *out = g_layers[i]; return; }
}

EXPORT void GetAllLayers(void (*receive)(layer_t)) { for (int i = 0; i < g_layer_count; i++) receive(g_layers[i]); }
EXPORT void RegisterLayerEvents(layer_delegates_t d) { g_layer_events = d; }
EXPORT void UnregisterLayerEvents(void) { memset(&g_layer_events, 0, sizeof g_layer_events); }

/* ---- assets ------------------------------------------------------------------------------ */

typedef struct { guid_t object_id; guid_t asset_id; dmat4_t transform; int32_t source; } asset_object_t;
static asset_object_t g_assets[MAX_ITEMS]; static int g_asset_count;

static asset_object_t *find_asset(guid_t id)
{
    for (int i = 0; i < g_asset_count; i++) if (guid_eq(&g_assets[i].object_id, &id)) return &g_assets[i];
    return NULL;
}

EXPORT void PlaceAsset(placeable_asset_t asset, const wchar16 *options)
{
    (void)options;
    /* Interactive placement: the user "clicks" once; the asset lands at the origin. */
    if (g_asset_count < MAX_ITEMS) {
        asset_object_t *a = &g_assets[g_asset_count++];
        memset(a, 0, sizeof *a);
        a->object_id = guid_from_int((uint32_t)g_asset_count, 0xA5);
        a->asset_id = asset.id; a->source = asset.source_type;
        for (int i = 0; i < 4; i++) a->transform.m[i * 5] = 1.0;
        if (g_asset.on_asset_placed) g_asset.on_asset_placed(asset.id, asset.source_type);
    }
    if (g_asset.on_end_placement) g_asset.on_end_placement();
}

EXPORT int32_t CreateAsset(placeable_asset_t asset, dmat4_t transform, asset_scaling_data_t scaling, const wchar16 *options)
{
    (void)scaling; (void)options;
    if (g_asset_count >= MAX_ITEMS) return 4; /* CreateFailed */
    asset_object_t *a = &g_assets[g_asset_count++];
    a->object_id = guid_from_int((uint32_t)g_asset_count, 0xA5);
    a->asset_id = asset.id; a->transform = transform; a->source = asset.source_type;
    return 0;
}

EXPORT int32_t ModifyAsset(guid_t object_id, dmat4_t transform, asset_scaling_data_t scaling, const wchar16 *options)
{
    (void)scaling; (void)options;
    asset_object_t *a = find_asset(object_id);
    if (!a) return 1; /* NotFound */
    a->transform = transform;
    return 0;
}

EXPORT int32_t DeleteAsset(guid_t object_id)
{
    for (int i = 0; i < g_asset_count; i++) {
        if (!guid_eq(&g_assets[i].object_id, &object_id)) continue;
        g_assets[i] = g_assets[--g_asset_count];
        return 0;
    }
    return 1;
}

EXPORT void GetTransform(guid_t object_id, dmat4_t *out)
{
    asset_object_t *a = find_asset(object_id);
    memset(out, 0, sizeof *out);
    if (a) *out = a->transform; else for (int i = 0; i < 4; i++) out->m[i * 5] = 1.0;
}

EXPORT void ResetObject(guid_t object_id) { (void)object_id; }
EXPORT guid_t GetFirstObjectInHierarchy(guid_t object_id) { return object_id; }
EXPORT void RegisterAssetEvents(asset_delegates_t d) { g_asset = d; }
EXPORT void UnregisterAssetEvents(void) { memset(&g_asset, 0, sizeof g_asset); }

/* ---- materials --------------------------------------------------------------------------- */

static color_t to_color(double r, double g, double b) { color_t c = { (uint8_t)(r * 255), (uint8_t)(g * 255), (uint8_t)(b * 255), 255 }; return c; }
static material_t *find_material(int32_t id) { for (int i = 0; i < g_material_count; i++) if (g_materials[i].id == id) return &g_materials[i]; return NULL; }

static material_entry_t make_entry(const material_t *m)
{
    material_entry_t e;
    memset(&e, 0, sizeof e);
    e.id = m->id;
    e.content_hash = (size_t)(m->r * 1000003 + m->g * 10007 + m->b * 101) ^ wlen(m->name);
    e.name = bstr_alloc(m->name);
    e.color_shader.type = 2; /* ColorShaderType.Color */
    e.color_shader.color = to_color(m->r, m->g, m->b);
    e.color_shader.brightness = 1.0;
    return e;
}

EXPORT void GetAllMaterials(uint8_t from_external, void (*receive)(material_entry_t))
{
    if (from_external) return; /* no referenced documents in the stand-in */
    for (int i = 0; i < g_material_count; i++) {
        material_entry_t e = make_entry(&g_materials[i]);
        receive(e);
        bstr_free(e.name);
    }
}

EXPORT uint8_t TryGetSollavexMaterialById(int32_t id, void (*receive)(native_material_t))
{
    material_t *m = find_material(id);
    if (!m) return 0;
    native_material_t n;
    memset(&n, 0, sizeof n);
    n.id = m->id; n.name = bstr_alloc(m->name);
    n.color.type = 2; n.color.color = to_color(m->r, m->g, m->b); n.color.brightness = 1.0;
    n.reflectivity.type = 1; n.transparency.type = 1; n.bump.type = 0; /* None shaders */
    receive(n);
    bstr_free(n.name);
    return 1;
}

EXPORT uint8_t TryGetEltadorMaterialById(int32_t id, void *receive) { (void)id; (void)receive; return 0; /* no attached data */ }

static void apply_native(material_t *m, const native_material_t *n)
{
    if (n->name) { free(m->name); m->name = wdup(n->name); }
    m->r = n->color.color.r / 255.0; m->g = n->color.color.g / 255.0; m->b = n->color.color.b / 255.0;
}

EXPORT uint8_t TryUpdateMaterial(native_material_t n, eltador_material_t e, material_attached_images_t images)
{
    (void)e; (void)images;
    material_t *m = find_material(n.id);
    if (!m) return 0;
    apply_native(m, &n);
    return 1;
}

EXPORT uint8_t TryCreateMaterial(native_material_t n, eltador_material_t e, material_attached_images_t images, void (*receive)(material_entry_t))
{
    (void)e; (void)images;
    if (g_material_count >= MAX_ITEMS) return 0;
    material_t *m = &g_materials[g_material_count];
    memset(m, 0, sizeof *m);
    m->id = 1000 + g_material_count++;
    apply_native(m, &n);
    material_entry_t entry = make_entry(m);
    receive(entry);
    bstr_free(entry.name);
    if (g_material_events.on_list_changed) g_material_events.on_list_changed();
    return 1;
}

EXPORT int32_t ValidateName(const wchar16 *name)
{
    size_t n = wlen(name);
    if (n > 63) return 2; /* NameTooLong */
    for (int i = 0; i < g_material_count; i++) if (wlen(g_materials[i].name) == n && memcmp(g_materials[i].name, name, n * 2) == 0) return 1;
    for (int i = 0; i < g_view_count; i++) if (wlen(g_views[i].name) == n && memcmp(g_views[i].name, name, n * 2) == 0) return 1;
    return 0;
}

EXPORT void RegisterMaterialEvents(material_delegates_t d) { g_material_events = d; }
EXPORT void UnregisterMaterialEvents(void) { memset(&g_material_events, 0, sizeof g_material_events); }

/* ---- views ------------------------------------------------------------------------------- */

static view_t *find_view(int32_t id) { for (int i = 0; i < g_view_count; i++) if (g_views[i].id == id) return &g_views[i]; return NULL; }

EXPORT void RegisterViewEvents(parameterless_cb cb) { g_view_events = cb; }
EXPORT void UnregisterViewEvents(void) { g_view_events = NULL; }

EXPORT void GetAllViews(void (*receive)(const view_entry_t *))
{
    for (int i = 0; i < g_view_count; i++) {
        view_entry_t e = { g_views[i].id, g_views[i].name };
        receive(&e);
    }
    g_view_list_reads++;
}

EXPORT uint8_t TryGetViewData(int32_t id, view_data_t **out)
{
    view_t *v = find_view(id);
    if (!v) return 0;
    *out = &v->data;
    return 1;
}

EXPORT uint8_t TryGetHeliodon(int32_t id, void *receive) { (void)id; (void)receive; return 0; /* no heliodon in the stand-in */ }

EXPORT void CreateView(const wchar16 *name, const view_data_t *data)
{
    if (g_view_count >= MAX_ITEMS) return;
    view_t *v = &g_views[g_view_count];
    v->id = 100 + g_view_count++;
    v->name = wdup(name);
    if (data) v->data = *data; else memset(&v->data, 0, sizeof v->data);
    if (g_view_events) g_view_events();
}

EXPORT uint8_t TryRenameView(int32_t id, const wchar16 *name)
{
    view_t *v = find_view(id);
    if (!v || ValidateName(name) != 0) return 0;
    free(v->name); v->name = wdup(name);
    if (g_view_events) g_view_events();
    return 1;
}

EXPORT uint8_t TryUpdateViewCamera(int32_t id, const view_data_t *data)
{
    view_t *v = find_view(id);
    if (!v || !data) return 0;
    v->data = *data;
    return 1;
}

EXPORT double GetPerspectiveDistance(void) { return 1000.0; }
EXPORT void ActivateView(int32_t id) { if (find_view(id)) g_active_view = id; }
EXPORT void RegisterMultiViewEvents(void (*cb)(int32_t, int32_t)) { g_multi_view = cb; }
EXPORT void UnregisterMultiViewEvents(void) { g_multi_view = NULL; }
EXPORT void *CreateCurrentView(void) { int *saved = malloc(sizeof(int)); *saved = g_active_view; return saved; }
EXPORT void RestoreAndDeleteView(void *handle) { if (handle) { g_active_view = *(int *)handle; free(handle); } }

/* ---- message boxes, undo ----------------------------------------------------------------- */

static void message(const char *kind, const wchar16 *title, const wchar16 *body)
{
    char t[256], b[700];
    wto_utf8(title, t, sizeof t); wto_utf8(body, b, sizeof b);
    snprintf(g_last_message, sizeof g_last_message, "%s: %s: %s", kind, t, b);
    fprintf(stderr, "[Sollavex stand-in] %s\n", g_last_message);
}

EXPORT void ShowMessageBox(const wchar16 *title, const wchar16 *body) { message("info", title, body); }
EXPORT void ShowMessageBoxCritical(const wchar16 *title, const wchar16 *body) { message("critical", title, body); }
EXPORT uint8_t ShowMessageBoxQuestion(const wchar16 *title, const wchar16 *body) { message("question", title, body); return (uint8_t)g_question_answer; }

EXPORT void ExecuteInUndoScope(const wchar16 *name, int32_t (*callback)(void))
{
    int32_t result = callback ? callback() : 1;
    if (result == 0) { g_undo_steps++; wto_utf8(name, g_last_undo, sizeof g_last_undo); }
}

/* ---- render queue ------------------------------------------------------------------------ */

EXPORT uint8_t RegisterVgs(guid_t id, int32_t *view_pane, vgs_delegates_t d, int32_t version)
{
    (void)version;
    for (int i = 0; i < 8; i++) {
        if (g_vgs[i].used) continue;
        g_vgs[i].used = 1; g_vgs[i].id = id; g_vgs[i].d = d; g_vgs[i].view_pane = 1 + i;
        *view_pane = 1 + i;
        event_metadata_t m = { 0, 0 };
        if (d.on_listener_setup) d.on_listener_setup(&m);
        return 1;
    }
    return 0;
}

static vgs_t *find_vgs(guid_t id) { for (int i = 0; i < 8; i++) if (g_vgs[i].used && guid_eq(&g_vgs[i].id, &id)) return &g_vgs[i]; return NULL; }

EXPORT uint8_t IsRegisteredVgs(guid_t id) { return find_vgs(id) != NULL; }

EXPORT uint8_t UnregisterVgs(guid_t id)
{
    vgs_t *v = find_vgs(id);
    if (!v) return 0;
    event_metadata_t m = { 0, 0 };
    if (v->d.on_listener_setdown) v->d.on_listener_setdown(&m);
    v->used = 0;
    return 1;
}

EXPORT uint8_t UnregisterVgsForClosedQueue(guid_t id) { vgs_t *v = find_vgs(id); if (!v) return 0; v->used = 0; return 1; }
EXPORT int32_t UpgradeVgsVersion(void) { return 2; /* VgsVersion.ProxyRewrite */ }

/* ---- StandIn_: what the host example does ------------------------------------------------ */

EXPORT void StandIn_SetVersions(int32_t year, int32_t sdk, int32_t cad) { g_year = year; g_sdk = sdk; g_cad = cad; }
EXPORT void StandIn_SetPauseReason(int32_t reason) { g_pause_reason = reason; }
EXPORT void StandIn_SetQuestionAnswer(int32_t yes) { g_question_answer = yes; }
EXPORT void StandIn_SetGeoLocation(double lat, double lon, double north) { g_has_geolocation = 1; g_geolocation.latitude_deg = lat; g_geolocation.longitude_deg = lon; g_geolocation.north_angle_deg = north; }
EXPORT int32_t StandIn_GetUndoStepCount(void) { return g_undo_steps; }
EXPORT const char *StandIn_GetLastUndoName(void) { return g_last_undo; }
EXPORT const char *StandIn_GetLastMessage(void) { return g_last_message; }
EXPORT int32_t StandIn_GetEmbeddedDataCount(void) { return g_embedded_count; }
EXPORT int32_t StandIn_GetAssetCount(void) { return g_asset_count; }
EXPORT int32_t StandIn_GetToolRefreshCount(void) { return g_refresh_count; }
EXPORT int32_t StandIn_GetMaterialCount(void) { return g_material_count; }
EXPORT int32_t StandIn_GetViewCount(void) { return g_view_count; }
/* How often the plug-in read the view list, and stored values of embedded data, to the end. */
EXPORT int32_t StandIn_GetViewListReads(void) { return g_view_list_reads; }
EXPORT int32_t StandIn_GetEmbeddedDataReads(void) { return g_embedded_reads; }

EXPORT void StandIn_AddDocument(int32_t id, int32_t active, const char *path)
{
    if (g_doc_count >= MAX_ITEMS) return;
    g_docs[g_doc_count].id = id; g_docs[g_doc_count].active = (uint8_t)active; g_docs[g_doc_count].path = wfrom_utf8(path);
    g_doc_count++;
}

EXPORT void StandIn_CloseDocument(int32_t id)
{
    for (int i = 0; i < g_doc_count; i++) if (g_docs[i].id == id) { free(g_docs[i].path); g_docs[i] = g_docs[--g_doc_count]; return; }
}

/* Raises a host document event (Models.DocumentEvent: 0 Opening ... 3 Changed ... 7 Saved). */
EXPORT void StandIn_RaiseDocumentEvent(int32_t document_event) { if (g_on_document_event) g_on_document_event(document_event); }

EXPORT void StandIn_AddLayer(int32_t index, int32_t active, int32_t visibility, double elevation)
{
    if (g_layer_count >= MAX_ITEMS) return;
    layer_t *l = &g_layers[g_layer_count++];
    memset(l, 0, sizeof *l);
    l->object_id = guid_from_int((uint32_t)index, 0x1A);
    l->layer_type = 1; l->is_active_layer = (uint8_t)active; l->visibility = visibility; l->elevation = elevation;
    if (g_layer_events.on_layers_changed) g_layer_events.on_layers_changed();
}

EXPORT void StandIn_AddMaterial(int32_t id, const char *name, double r, double g, double b)
{
    if (g_material_count >= MAX_ITEMS) return;
    material_t *m = &g_materials[g_material_count++];
    m->id = id; m->name = wfrom_utf8(name); m->r = r; m->g = g; m->b = b;
    if (g_material_events.on_list_changed) g_material_events.on_list_changed();
}

EXPORT void StandIn_AddView(const char *name)
{
    wchar16 *w = wfrom_utf8(name);
    view_data_t data;
    memset(&data, 0, sizeof data);
    data.view_matrix[0] = data.view_matrix[4] = data.view_matrix[8] = 1.0;
    data.perspective_distance = 1000.0;
    CreateView(w, &data);
    free(w);
}

/* A value the document already holds under the tag (a local entry, as an earlier session stored it). */
EXPORT void StandIn_AddEmbeddedData(uint32_t tag, const char *data)
{
    wchar16 *scope = wfrom_utf8("");
    data_object_identifier_t id = { guid_from_int(0x5EED + (uint32_t)g_embedded_count, 0xDA), scope, tag };
    CreateLocalEmbeddedData(id, (const uint8_t *)data, strlen(data));
    free(scope);
}

EXPORT void StandIn_SetMultiViewState(int32_t state, int32_t pane) { if (g_multi_view) g_multi_view(state, pane); }
EXPORT void StandIn_RaiseApplicationEdit(void) { if (g_app.on_edit) g_app.on_edit(); }
EXPORT void StandIn_RaiseApplicationShutdown(void) { if (g_app.on_shutdown) g_app.on_shutdown(); }
EXPORT void StandIn_RaiseAfterPendingUpdates(void) { if (g_app.on_after_pending_updates) g_app.on_after_pending_updates(); }

EXPORT void StandIn_Log(int32_t level, const char *text)
{
    if (!g_log) return;
    wchar16 *w = wfrom_utf8(text);
    wchar16 *messages[1] = { w };
    g_log(level, messages, 1);
    free(w);
}

EXPORT const char *StandIn_GetLocalizedString(const char *key)
{
    static char out[512];
    out[0] = 0;
    if (!g_has_localization || !g_localization.get_localized_string) return out;
    wchar16 *w = wfrom_utf8(key);
    wchar16 *s = g_localization.get_localized_string(w);
    wto_utf8(s, out, sizeof out);
    free(w);
    return out;
}

/* Tools: the registered callbacks are called as the host's toolbar would; results land here. */
static guid_t g_tool_ids[MAX_ITEMS]; static int g_tool_id_count;
typedef struct { guid_t id; uint8_t has_modes; const char *message, *title, *universal_name, *help_text, *icon_name; } tool_def_t;
typedef struct { int32_t index; guid_t mode_id; int32_t command_type; const char *help_text, *message, *title, *icon_name; uint8_t is_enabled, is_checked; } tool_mode_def_t;
static char g_tool_text[8192];

static void on_tool_ids(void *env, const guid_t *ids, size_t count)
{
    (void)env;
    g_tool_id_count = (int)(count < MAX_ITEMS ? count : MAX_ITEMS);
    memcpy(g_tool_ids, ids, (size_t)g_tool_id_count * sizeof(guid_t));
}

static void on_tool(void *env, const void *tool)
{
    (void)env;
    const tool_def_t *t = tool;
    snprintf(g_tool_text, sizeof g_tool_text, "%s|%s|%d", t->universal_name ? t->universal_name : "", t->title ? t->title : "", t->has_modes);
}

static void on_tool_modes(void *env, const void *modes, size_t count)
{
    (void)env;
    const tool_mode_def_t *m = modes;
    size_t used = 0;
    g_tool_text[0] = 0;
    for (size_t i = 0; i < count && used < sizeof g_tool_text; i++)
        used += (size_t)snprintf(g_tool_text + used, sizeof g_tool_text - used, "%d|%d|%s|%d|%d\n", m[i].index, m[i].command_type,
                                 m[i].title ? m[i].title : "", m[i].is_enabled, m[i].is_checked);
}

EXPORT int32_t StandIn_GetToolIds(guid_t *out, int32_t capacity)
{
    g_tool_id_count = 0;
    if (g_get_tool_ids) g_get_tool_ids(NULL, on_tool_ids);
    int n = g_tool_id_count < capacity ? g_tool_id_count : capacity;
    memcpy(out, g_tool_ids, (size_t)n * sizeof(guid_t));
    return g_tool_id_count;
}

/* "UniversalName|Title|HasModes" of a tool. */
EXPORT const char *StandIn_DescribeTool(guid_t id) { g_tool_text[0] = 0; if (g_get_tool) g_get_tool(id, NULL, on_tool); return g_tool_text; }
/* One "Index|CommandType|Title|IsEnabled|IsChecked" line per mode. */
EXPORT const char *StandIn_DescribeToolModes(guid_t id) { g_tool_text[0] = 0; if (g_get_tool_modes) g_get_tool_modes(id, NULL, on_tool_modes); return g_tool_text; }
EXPORT void StandIn_ExecuteTool(guid_t id) { if (g_on_tool_execute) g_on_tool_execute(id); }
EXPORT void StandIn_ExecuteToolMode(guid_t id, size_t group, size_t new_mode, size_t old_mode) { if (g_on_tool_mode_execute) g_on_tool_mode_execute(id, group, new_mode, old_mode); }

/* Sends one change block to every registered render queue: a cube of the first material per
 * object count, moved along x, then the camera. */
EXPORT int32_t StandIn_SendScene(int32_t object_count)
{
    static const double p[8][3] = { {0,0,0},{1000,0,0},{1000,1000,0},{0,1000,0},{0,0,1000},{1000,0,1000},{1000,1000,1000},{0,1000,1000} };
    static const int32_t t[12][3] = { {0,2,1},{0,3,2},{4,5,6},{4,6,7},{0,1,5},{0,5,4},{1,2,6},{1,6,5},{2,3,7},{2,7,6},{3,0,4},{3,4,7} };
    double normals[8][3] = { {0} }, uvs[8][2] = { {0} };
    int sent = 0;
    for (int q = 0; q < 8; q++) {
        if (!g_vgs[q].used) continue;
        vgs_delegates_t *d = &g_vgs[q].d;
        event_metadata_t m = { (uint64_t)(object_count * 4 + g_material_count + 1), 0 };
        guid_t block = guid_from_int(1, 0xCB), tess = guid_from_int(1, 0x7E);
        if (d->on_change_block_begin) d->on_change_block_begin(&m, &block);
        span_t sp = { 8, (void *)p }, sn = { 8, normals }, su = { 8, uvs }, st = { 12, (void *)t };
        if (d->on_tessellation_add) d->on_tessellation_add(&m, &tess);
        if (d->on_tessellation_modify_begin) d->on_tessellation_modify_begin(&m, &tess);
        if (d->on_tessellation_modify_subpart) d->on_tessellation_modify_subpart(&m, &tess, &sp, &sn, &su, &st);
        if (d->on_tessellation_modify_end) d->on_tessellation_modify_end(&m, &tess);
        guid_t material_ids[MAX_ITEMS];
        for (int i = 0; i < g_material_count; i++) {
            material_ids[i] = guid_from_int((uint32_t)g_materials[i].id, 0x3A);
            uint16_t *name = g_materials[i].name;
            span_t sname = { wlen(name), name };
            if (d->on_material_add) d->on_material_add(&m, &material_ids[i], &sname, NULL, NULL, NULL);
            double color[4] = { g_materials[i].r, g_materials[i].g, g_materials[i].b, 1.0 };
            raw_bitmap_image_t none;
            memset(&none, 0, sizeof none);
            if (d->on_material_modify) d->on_material_modify(&m, &material_ids[i], color, 1, 1, &none, &none, &none, 0.0, &none, 0.0, 0.5);
            m.completed++;
        }
        for (int i = 0; i < object_count; i++) {
            guid_t object = guid_from_int((uint32_t)(i + 1), 0x0B);
            optional_proxy_t proxy;
            memset(&proxy, 0, sizeof proxy);
            if (d->on_object_add) d->on_object_add(&m, &object, &tess, &proxy);
            dmat4_t transform;
            memset(&transform, 0, sizeof transform);
            for (int k = 0; k < 4; k++) transform.m[k * 5] = 1.0;
            transform.m[12] = 2000.0 * i;
            if (d->on_object_modify_transform) d->on_object_modify_transform(&m, &object, &transform);
            if (g_material_count > 0) {
                span_t materials = { 1, &material_ids[i % g_material_count] };
                if (d->on_object_modify_material) d->on_object_modify_material(&m, &object, &materials);
            }
            m.completed++;
        }
        camera_t camera = { { 5000, -5000, 3000 }, { -0.6, 0.6, -0.4 }, { 0, 0, 1 }, { 1000, 750 }, 1000 };
        if (d->on_camera_modify) d->on_camera_modify(&m, &camera);
        m.completed = m.total;
        if (d->on_change_block_end) d->on_change_block_end(&m, &block);
        sent++;
    }
    return sent;
}
