/*
 * Declares the managed surface of the SketchUp C API that the wrapper structs call. Each method
 * mirrors one native function and takes opaque handle structs; all of them return an SUResult
 * status except SUInitialize, SUTerminate, SUGetAPIVersion and the To… conversions. Lists are read
 * in two calls: a GetNum… call yields a count, the caller allocates an array of that size and
 * passes it with its length, and the Get… call fills it and reports how many it wrote. String
 * results come back through an SUStringRef that the caller creates before the call and releases
 * afterwards. Create and Release functions take handles by out and ref so the native side can set
 * or clear them.
 */
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    /// <summary>
    /// The wrapper structs reach these functions through NativeApi.Do rather than binding native
    /// functions themselves.
    /// </summary>
    public interface INativeApi
    {
        /// <summary>
        /// SUInitialize is paired with SUTerminate; the SketchUp C API expects initialization
        /// before its other calls.
        /// </summary>
        void SUInitialize();
        void SUTerminate();
        /// <summary>
        /// The version comes back as two out longs with no status, so there is no failure code to
        /// check here.
        /// </summary>
        void SUGetAPIVersion(
            out long major,
            out long minor
        );
        /// <summary>
        /// To… conversions return the converted handle directly instead of a status, so a bad input
        /// cannot be reported through SUResult.
        /// </summary>
        SUEntityRef SUAttributeDictionaryToEntity(SUAttributeDictionaryRef attributeDictionary);
        /// <summary>
        /// The caller passes a string already created with SUStringCreate and the name is written
        /// into it; SUSceneRef.Name shows the create, fill, convert, release sequence.
        /// </summary>
        SUResult SUAttributeDictionaryGetName(SUAttributeDictionaryRef attributeDictionary, ref SUStringRef name);
        /// <summary>
        /// LPUTF8Str marshals the key as a null-terminated UTF-8 string; typedValue must already
        /// exist, as SUShadowInfoRef.GetValue creates it with SUTypedValueCreate first.
        /// </summary>
        SUResult SUAttributeDictionaryGetValue(SUAttributeDictionaryRef attributeDictionary, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, ref SUTypedValueRef typedValue);
        SUResult SUAttributeDictionaryGetNumKeys(SUAttributeDictionaryRef dictionary, out long count);
        /// <summary>
        /// [In, Out] marshals the array contents both ways, so handles the caller places in keys
        /// reach the native call before results are copied back; len is the array length and count
        /// reports how many keys were filled.
        /// </summary>
        SUResult SUAttributeDictionaryGetKeys(SUAttributeDictionaryRef dictionary, long len, [In, Out] SUStringRef[] keys, out long count);
        SUEntityRef SUComponentDefinitionToEntity(SUComponentDefinitionRef componentDefinition);
        SUDrawingElementRef SUComponentDefinitionToDrawingElement(SUComponentDefinitionRef componentDefinition);
        SUResult SUComponentDefinitionGetName(SUComponentDefinitionRef componentDefinition, ref SUStringRef name);
        SUResult SUComponentDefinitionGetEntities(SUComponentDefinitionRef componentDefinition, out SUEntitiesRef entities);
        SUResult SUComponentDefinitionGetBehavior(SUComponentDefinitionRef componentDefinition, out SUComponentBehavior behavior);
        /// <summary>
        /// dvec3 is GlmSharp's three-double vector, so each out point or direction arrives as three
        /// doubles.
        /// </summary>
        SUResult SUCameraGetOrientation(SUCameraRef camera, out dvec3 position, out dvec3 target, out dvec3 upVector);
        SUResult SUCameraGetPerspectiveFrustumFOV(SUCameraRef camera, out double fov);
        SUResult SUCameraGetAspectRatio(SUCameraRef camera, out double aspectRatio);
        SUResult SUCameraGetPerspective(SUCameraRef camera, out bool perspective);
        SUResult SUCameraGetFOVIsHeight(SUCameraRef camera, out bool isFovHeight);
        SUResult SUCameraGetDirection(SUCameraRef camera, out dvec3 direction);
        SUEntityRef SUComponentInstanceToEntity(SUComponentInstanceRef instance);
        SUDrawingElementRef SUComponentInstanceToDrawingElement(SUComponentInstanceRef instance);
        SUResult SUComponentInstanceGetName(SUComponentInstanceRef instance, ref SUStringRef name);
        /// <summary>
        /// The transform arrives by value as sixteen doubles in SUTransformation.
        /// </summary>
        SUResult SUComponentInstanceGetTransform(SUComponentInstanceRef instance, out SUTransformation transform);
        SUResult SUComponentInstanceGetDefinition(SUComponentInstanceRef instance, out SUComponentDefinitionRef component);
        SUEntityRef SUDrawingElementToEntity(SUDrawingElementRef elem);
        SUResult SUDrawingElementGetMaterial(SUDrawingElementRef elem, out SUMaterialRef material);
        SUResult SUDrawingElementGetLayer(SUDrawingElementRef elem, out SULayerRef layer);
        SUResult SUDrawingElementGetHidden(SUDrawingElementRef elem, out bool isHidden);
        SUResult SUEntitiesGetBoundingBox(SUEntitiesRef entities, out SUBoundingBox3D boundingBox);
        SUResult SUEntitiesGetNumFaces(SUEntitiesRef entities, out long count);
        /// <summary>
        /// The caller sizes faces from SUEntitiesGetNumFaces and passes that size as len; [Out]
        /// copies results back only, so existing contents are not sent in.
        /// </summary>
        SUResult SUEntitiesGetFaces(SUEntitiesRef entities, long len, [Out] SUFaceRef[] faces, out long count);
        SUResult SUEntitiesGetNumGroups(SUEntitiesRef entities, out long count);
        SUResult SUEntitiesGetGroups(SUEntitiesRef entities, long len, [Out] SUGroupRef[] groups, out long count);
        SUResult SUEntitiesGetNumInstances(SUEntitiesRef entities, out long count);
        SUResult SUEntitiesGetInstances(SUEntitiesRef entities, long len, [Out] SUComponentInstanceRef[] instances, out long count);
        SUResult SUEntityGetID(SUEntityRef elem, out int id);
        SUResult SUEntityGetNumAttributeDictionaries(SUEntityRef elem, out long count);
        SUResult SUEntityGetAttributeDictionaries(SUEntityRef elem, long len, [Out] SUAttributeDictionaryRef[] attributeDictionaries, out long count);
        /// <summary>
        /// Looks up a single dictionary by its UTF-8 name instead of listing them all.
        /// </summary>
        SUResult SUEntityGetAttributeDictionary(
            SUEntityRef elem,
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            string name,
            out SUAttributeDictionaryRef attributeDictionary);
        SUEntityRef SUFaceToEntity(SUFaceRef face);
        SUDrawingElementRef SUFaceToDrawingElement(SUFaceRef face);
        SUResult SUFaceGetFrontMaterial(SUFaceRef face, out SUMaterialRef material);
        SUResult SUFaceGetBackMaterial(SUFaceRef face, out SUMaterialRef material);
        SUEntityRef SUGroupToEntity(SUGroupRef group);
        SUDrawingElementRef SUGroupToDrawingElement(SUGroupRef group);
        SUComponentInstanceRef SUGroupToComponentInstance(SUGroupRef group);
        SUResult SUGroupGetName(SUGroupRef group, ref SUStringRef name);
        SUResult SUGroupGetTransform(SUGroupRef group, out SUTransformation transform);
        SUResult SUGroupGetEntities(SUGroupRef group, out SUEntitiesRef entities);
        /// <summary>
        /// SUImageRepCreate and SUImageRepRelease bracket an image rep's lifetime;
        /// SUTextureRef.ImageRep creates one and has a texture getter fill it by ref.
        /// </summary>
        SUResult SUImageRepCreate(out SUImageRepRef image);
        SUResult SUImageRepRelease(ref SUImageRepRef image);
        SUResult SUImageRepGetPixelDimensions(SUImageRepRef image, out long width, out long height);
        SUResult SUImageRepGetDataSize(SUImageRepRef image, out long dataSize, out long bitsPerPixel);
        SUResult SUImageRepGetRowPadding(SUImageRepRef image, out long rowPadding);
        /// <summary>
        /// pixelData must hold at least dataSize bytes, the size reported by SUImageRepGetDataSize.
        /// </summary>
        SUResult SUImageRepGetData(SUImageRepRef image, long dataSize, [Out] byte[] pixelData);
        SUEntityRef SULayerFolderToEntity(SULayerFolderRef layerFolder);
        SUResult SULayerFolderGetNumLayers(SULayerFolderRef layerFolder, out long numberOfLayers);
        SUResult SULayerFolderGetLayers(SULayerFolderRef layerFolder, long length, [Out] SULayerRef[] layers, out long count);
        SUResult SULayerFolderGetNumLayerFolders(SULayerFolderRef layerFolder, out long numberOfLayerFolders);
        SUResult SULayerFolderGetLayerFolders(SULayerFolderRef layerFolder, long length, [Out] SULayerFolderRef[] layerFolders, out long count);
        SUResult SULayerFolderGetParentLayerFolder(SULayerFolderRef layerFolder, out SULayerFolderRef parentFolder);
        SUResult SULayerFolderGetVisibility(SULayerFolderRef layerFolder, out bool isVisible);
        SUEntityRef SULayerToEntity(SULayerRef layer);
        SUResult SULayerGetName(SULayerRef layer, ref SUStringRef name);
        SUResult SULayerGetVisibility(SULayerRef layer, out bool isVisible);
        SUResult SULayerGetParentLayerFolder(SULayerRef layer, out SULayerFolderRef parentFolder);
        SUEntityRef SUMaterialToEntity(SUMaterialRef material);
        SUResult SUMaterialGetName(SUMaterialRef material, ref SUStringRef name);
        SUResult SUMaterialGetColor(SUMaterialRef material, out SUColor color);
        SUResult SUMaterialGetTexture(SUMaterialRef material, out SUTextureRef texture);
        SUResult SUMaterialGetOpacity(SUMaterialRef material, out double alpha);
        SUResult SUMaterialGetUseOpacity(SUMaterialRef material, out bool useOpacity);
        SUResult SUMaterialGetType(SUMaterialRef material, out SUMaterialType type);
        /// <summary>
        /// The mesh helper is created for one face and has to be freed with SUMeshHelperRelease,
        /// which takes it by ref.
        /// </summary>
        SUResult SUMeshHelperCreate(out SUMeshHelperRef mesh, SUFaceRef face);
        SUResult SUMeshHelperRelease(ref SUMeshHelperRef mesh);
        SUResult SUMeshHelperGetNumTriangles(SUMeshHelperRef mesh, out long count);
        SUResult SUMeshHelperGetNumVertices(SUMeshHelperRef mesh, out long count);
        /// <summary>
        /// Vertex indices come back as longs that refer into the array read by
        /// SUMeshHelperGetVertices.
        /// </summary>
        SUResult SUMeshHelperGetVertexIndices(SUMeshHelperRef mesh, long len, [Out] long[] indices, out long count);
        SUResult SUMeshHelperGetVertices(SUMeshHelperRef mesh, long len, [Out] dvec3[] vertices, out long count);
        /// <summary>
        /// STQ texture coordinates are read into dvec3 arrays, with separate calls for the front
        /// and back sides.
        /// </summary>
        SUResult SUMeshHelperGetFrontSTQCoords(SUMeshHelperRef mesh, long len, [Out] dvec3[] stq, out long count);
        SUResult SUMeshHelperGetBackSTQCoords(SUMeshHelperRef mesh, long len, [Out] dvec3[] stq, out long count);
        SUResult SUMeshHelperGetNormals(SUMeshHelperRef mesh, long len, [Out] dvec3[] normals, out long count);
        /// <summary>
        /// The file path is passed as UTF-8; on failure SUModelRef.CreateFromFile turns the status
        /// into a DocumentLoadException.
        /// </summary>
        SUResult SUModelCreateFromFile(out SUModelRef model, [MarshalAs(UnmanagedType.LPUTF8Str)] string filePath);
        SUResult SUModelRelease(ref SUModelRef model);
        SUResult SUModelGetEntities(SUModelRef model, out SUEntitiesRef entities);
        SUResult SUModelGetNumMaterials(SUModelRef model, out long count);
        SUResult SUModelGetMaterials(SUModelRef model, long len, [Out] SUMaterialRef[] materials, out long count);
        SUResult SUModelGetNumAttributeDictionaries(SUModelRef model, out long count);
        SUResult SUModelGetAttributeDictionaries(SUModelRef model, long len, [Out] SUAttributeDictionaryRef[] dictionaries, out long count);
        SUResult SUModelGetNumComponentDefinitions(SUModelRef model, out long count);
        SUResult SUModelGetComponentDefinitions(SUModelRef model, long len, [Out] SUComponentDefinitionRef[] definitions, out long count);
        SUResult SUModelGetNumGroupDefinitions(SUModelRef model, out long count);
        SUResult SUModelGetGroupDefinitions(SUModelRef model, long len, [Out] SUComponentDefinitionRef[] definitions, out long count);
        /// <summary>
        /// SUModelRef.GetLayerZero passes len 1 here so that only the first layer is read.
        /// </summary>
        SUResult SUModelGetLayers(SUModelRef model, long len, [Out] SULayerRef[] layers, out long count);
        SUResult SUModelGetCamera(SUModelRef model, out SUCameraRef camera);
        SUResult SUModelGetNumScenes(SUModelRef model, out long count);
        SUResult SUModelGetScenes(SUModelRef model, long len, [Out] SUSceneRef[] scenes, out long count);
        SUResult SUModelGetShadowInfo(SUModelRef model, out SUShadowInfoRef shadowInfo);
        SUResult SUModelGetVersion(SUModelRef model, out int major, out int minor, out int build);
        /// <summary>
        /// The statistics array is passed without a length; SUModelRef.GetStatistics allocates
        /// eight ints for it, so the native side must write no more than that.
        /// </summary>
        SUResult SUModelGetStatistics(SUModelRef model, [Out] int[] statistics);
        SUEntityRef SUSceneToEntity(SUSceneRef scene);
        SUResult SUSceneGetUseCamera(SUSceneRef scene, out bool useCamera);
        SUResult SUSceneGetCamera(SUSceneRef scene, out SUCameraRef camera);
        SUResult SUSceneGetName(SUSceneRef scene, ref SUStringRef name);
        SUResult SUSceneGetShadowInfo(SUSceneRef scene, out SUShadowInfoRef shadowInfo);
        SUResult SUSceneGetUseShadowInfo(SUSceneRef scene, out bool useShadowInfo);
        SUResult SUSceneGetUseRenderingOptions(SUSceneRef scene, out bool useRenderingOptions);
        SUResult SUSceneGetUseHidden(SUSceneRef scene, out bool useHidden);
        SUResult SUSceneGetUseHiddenGeometry(SUSceneRef scene, out bool useHidden);
        SUResult SUSceneGetUseHiddenObjects(SUSceneRef scene, out bool useHidden);
        SUResult SUSceneGetUseHiddenLayers(SUSceneRef scene, out bool useHiddenLayers);
        SUResult SUSceneGetUseSectionPlanes(SUSceneRef scene, out bool useSectionPlanes);
        SUResult SUShadowInfoGetValue(
            SUShadowInfoRef shadow_info,
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            string key,
            ref SUTypedValueRef value_out);
        /// <summary>
        /// Strings used as out-parameters are created here and freed with SUStringRelease, which
        /// takes the handle by ref.
        /// </summary>
        SUResult SUStringCreate(out SUStringRef stringRef);
        SUResult SUStringRelease(ref SUStringRef stringRef);
        SUResult SUStringGetUTF8Length(SUStringRef stringRef, out long length);
        /// <summary>
        /// charArrayLength counts bytes including the terminator; SUStringRef.ToString passes
        /// length + 1 for that reason.
        /// </summary>
        SUResult SUStringGetUTF8(SUStringRef stringRef, long charArrayLength, [Out] byte[] outCharArray, out long outNumberOfCharsCopied);
        SUEntityRef SUTextureToEntity(SUTextureRef texture);
        SUResult SUTextureGetDimensions(SUTextureRef texture, out long width, out long height, out double sScale, out double tScale);
        /// <summary>
        /// Writes the texture image to a file at the given UTF-8 path.
        /// </summary>
        SUResult SUTextureWriteToFile(
            SUTextureRef texture,
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            string filePath);
        SUResult SUTextureGetFileName(SUTextureRef texture, ref SUStringRef fileName);
        SUResult SUTextureGetUseAlphaChannel(SUTextureRef texture, out bool alphaChannelUsed);
        SUResult SUTextureGetImageRep(SUTextureRef texture, ref SUImageRepRef image);
        SUResult SUTextureGetColorizedImageRep(SUTextureRef texture, ref SUImageRepRef image);
        /// <summary>
        /// Typed values follow the same create, fill, release sequence as strings.
        /// </summary>
        SUResult SUTypedValueCreate(out SUTypedValueRef typedValue);
        SUResult SUTypedValueRelease(ref SUTypedValueRef typedValue);
        SUResult SUTypedValueGetType(SUTypedValueRef typedValue, out SUTypedValueType type);
        SUResult SUTypedValueGetInt32(SUTypedValueRef typedValue, out int int32Value);
        SUResult SUTypedValueGetDouble(SUTypedValueRef typedValue, out double doubleValue);
        SUResult SUTypedValueGetBool(SUTypedValueRef typedValue, out bool boolValue);
        SUResult SUTypedValueGetTime(SUTypedValueRef typedValue, out long timeValue);
        /// <summary>
        /// String contents are written into a caller-created SUStringRef rather than returned
        /// directly.
        /// </summary>
        SUResult SUTypedValueGetString(SUTypedValueRef typedValue, ref SUStringRef stringValue);
        SUResult SUTypedValueGetVector3d(SUTypedValueRef typedValue, out dvec3 vector3dValue);
    }
}
