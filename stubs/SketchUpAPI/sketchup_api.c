/* Stands in for SketchUp's C API library (SketchUpAPI), which the plug-in uses through 058's NativeApiDll to load
 * .skp files. SketchUp is a host program and its library cannot be had; this plain stand-in holds only the entry
 * points of the plug-in's ".skp" load (an external document placed in the model: NativeSketchupModel is created
 * from the file, its bounds are read and it is released).
 *
 * The ".skp" files this stand-in reads are plain text of its own, not SketchUp's format:
 *   line 1:        skp-standin 1
 *   further lines: "v X Y Z" one vertex of the model's top-level geometry (inches), or "# ..." a comment,
 *                  or empty.
 * A missing file or any other content is SU_ERROR_SERIALIZATION. Every model has its layer zero ("Layer0").
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <float.h>

typedef enum {
    SU_ERROR_NONE = 0,
    SU_ERROR_NULL_POINTER_INPUT = 1,
    SU_ERROR_INVALID_INPUT = 2,
    SU_ERROR_NULL_POINTER_OUTPUT = 3,
    SU_ERROR_INVALID_OUTPUT = 4,
    SU_ERROR_SERIALIZATION = 7
} SUResult;

typedef struct { double x, y, z; } SUPoint3D;
typedef struct { SUPoint3D min_point, max_point; } SUBoundingBox3D;

typedef struct SUModel SUModel;
typedef struct { SUModel *model; } SUEntities;
typedef struct { SUModel *model; const char *name; } SULayer;

struct SUModel {
    SUEntities entities;
    SULayer layer_zero;
    size_t vertex_count;
    SUPoint3D *vertices;
};

typedef struct { SUModel *ptr; } SUModelRef;
typedef struct { SUEntities *ptr; } SUEntitiesRef;
typedef struct { SULayer *ptr; } SULayerRef;

/* Nothing to set up: models are read on demand. */
void SUInitialize(void) {}

static SUResult read_model(FILE *file, SUModel *model)
{
    char line[512];
    size_t capacity = 0;
    if (!fgets(line, sizeof line, file) || strncmp(line, "skp-standin 1", 13) != 0)
        return SU_ERROR_SERIALIZATION;
    while (fgets(line, sizeof line, file)) {
        SUPoint3D p;
        char rest;
        if (line[0] == '#' || line[strspn(line, " \t\r\n")] == '\0')
            continue;
        if (sscanf(line, " v %lf %lf %lf %c", &p.x, &p.y, &p.z, &rest) != 3)
            return SU_ERROR_SERIALIZATION;
        if (model->vertex_count == capacity) {
            capacity = capacity ? capacity * 2 : 16;
            SUPoint3D *grown = realloc(model->vertices, capacity * sizeof *grown);
            if (!grown)
                return SU_ERROR_SERIALIZATION;
            model->vertices = grown;
        }
        model->vertices[model->vertex_count++] = p;
    }
    return SU_ERROR_NONE;
}

SUResult SUModelCreateFromFile(SUModelRef *model, const char *file_path)
{
    if (!model)
        return SU_ERROR_NULL_POINTER_OUTPUT;
    if (!file_path)
        return SU_ERROR_NULL_POINTER_INPUT;
    FILE *file = fopen(file_path, "r");
    if (!file)
        return SU_ERROR_SERIALIZATION;
    SUModel *created = calloc(1, sizeof *created);
    SUResult result = created ? read_model(file, created) : SU_ERROR_SERIALIZATION;
    fclose(file);
    if (result != SU_ERROR_NONE) {
        if (created)
            free(created->vertices);
        free(created);
        return result;
    }
    created->entities.model = created;
    created->layer_zero.model = created;
    created->layer_zero.name = "Layer0";
    model->ptr = created;
    return SU_ERROR_NONE;
}

SUResult SUModelRelease(SUModelRef *model)
{
    if (!model)
        return SU_ERROR_NULL_POINTER_INPUT;
    if (!model->ptr)
        return SU_ERROR_INVALID_INPUT;
    free(model->ptr->vertices);
    free(model->ptr);
    model->ptr = NULL;
    return SU_ERROR_NONE;
}

SUResult SUModelGetEntities(SUModelRef model, SUEntitiesRef *entities)
{
    if (!model.ptr)
        return SU_ERROR_INVALID_INPUT;
    if (!entities)
        return SU_ERROR_NULL_POINTER_OUTPUT;
    entities->ptr = &model.ptr->entities;
    return SU_ERROR_NONE;
}

/* Layer zero comes first; it is the only layer these files have. */
SUResult SUModelGetLayers(SUModelRef model, size_t len, SULayerRef layers[], size_t *count)
{
    if (!model.ptr)
        return SU_ERROR_INVALID_INPUT;
    if (!layers || !count)
        return SU_ERROR_NULL_POINTER_OUTPUT;
    *count = 0;
    if (len > 0) {
        layers[0].ptr = &model.ptr->layer_zero;
        *count = 1;
    }
    return SU_ERROR_NONE;
}

/* The box around all vertices; a model without geometry has an empty box at the origin. */
SUResult SUEntitiesGetBoundingBox(SUEntitiesRef entities, SUBoundingBox3D *box)
{
    if (!entities.ptr)
        return SU_ERROR_INVALID_INPUT;
    if (!box)
        return SU_ERROR_NULL_POINTER_OUTPUT;
    const SUModel *model = entities.ptr->model;
    if (model->vertex_count == 0) {
        memset(box, 0, sizeof *box);
        return SU_ERROR_NONE;
    }
    SUPoint3D lo = { DBL_MAX, DBL_MAX, DBL_MAX }, hi = { -DBL_MAX, -DBL_MAX, -DBL_MAX };
    for (size_t i = 0; i < model->vertex_count; i++) {
        const SUPoint3D *p = &model->vertices[i];
        if (p->x < lo.x) lo.x = p->x;
        if (p->y < lo.y) lo.y = p->y;
        if (p->z < lo.z) lo.z = p->z;
        if (p->x > hi.x) hi.x = p->x;
        if (p->y > hi.y) hi.y = p->y;
        if (p->z > hi.z) hi.z = p->z;
    }
    box->min_point = lo;
    box->max_point = hi;
    return SU_ERROR_NONE;
}
