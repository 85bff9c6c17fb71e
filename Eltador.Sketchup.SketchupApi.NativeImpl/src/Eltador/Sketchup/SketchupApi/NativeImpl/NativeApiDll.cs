/*
 * Binds the SketchUp C API library through platform invoke, with one private static extern per
 * native entry point, each forwarded by an explicit INativeApi member so callers reach native code
 * only through that interface. Every binding uses the cdecl convention, passes strings in as
 * null-terminated UTF-8, reads one-byte C booleans as I1, and exchanges handle structs and
 * GlmSharp dvec3 values by value, out or ref. Most calls return an SUResult, and their out values
 * count only when it reports success. Handles from Create calls belong to the caller until the
 * matching Release.
 */
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    /// <summary>
    /// The dll method provider for NativeApi.Do: the SketchUp C API library, called directly.
    /// </summary>
    public class NativeApiDll : INativeApi
    {
        /// <summary>
        /// Base library name shared by every DllImport below; the runtime maps it to the platform's
        /// file name, such as adding .dll on Windows, so changing it here retargets all bindings at
        /// once.
        /// </summary>
        public const string Library = "SketchUpAPI";

        /// <summary>
        /// Must be called once before any other SketchUp API call; nothing here enforces that
        /// order, so the caller owns it.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SUInitialize();
        /// <summary>
        /// Explicit implementation lets this instance member carry the same name and signature as
        /// the private static extern without clashing; the same pattern repeats for every binding
        /// below.
        /// </summary>
        void INativeApi.SUInitialize() => SUInitialize();

        /// <summary>
        /// Pairs with SUInitialize and ends API use; handles obtained earlier are not to be used
        /// after this call.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SUTerminate();
        void INativeApi.SUTerminate() => SUTerminate();

        /// <summary>
        /// The native parameters are size_t, and mapping them to long gives 64 bits, matching a
        /// 64-bit process.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SUGetAPIVersion(out long major, out long minor);
        void INativeApi.SUGetAPIVersion(out long major, out long minor) => SUGetAPIVersion(out major, out minor);

        /// <summary>
        /// Conversions such as this one return the handle viewed as its base entity type directly,
        /// with no SUResult, so they cannot report failure; the entity handle then reaches shared
        /// calls like SUEntityGetID and the attribute-dictionary calls.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUEntityRef SUAttributeDictionaryToEntity(SUAttributeDictionaryRef attributeDictionary);
        SUEntityRef INativeApi.SUAttributeDictionaryToEntity(SUAttributeDictionaryRef attributeDictionary) => SUAttributeDictionaryToEntity(attributeDictionary);

        /// <summary>
        /// name is passed by ref because the native side writes into a string the caller has
        /// already created with SUStringCreate; the caller reads it with SUStringGetUTF8Length and
        /// SUStringGetUTF8 and frees it with SUStringRelease. Every other GetName binding below
        /// follows this rule.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUAttributeDictionaryGetName(SUAttributeDictionaryRef attributeDictionary, ref SUStringRef name);
        SUResult INativeApi.SUAttributeDictionaryGetName(SUAttributeDictionaryRef attributeDictionary, ref SUStringRef name) => SUAttributeDictionaryGetName(attributeDictionary, ref name);

        /// <summary>
        /// The key is marshalled as null-terminated UTF-8, so non-ASCII keys reach the library
        /// intact; typedValue must already exist from SUTypedValueCreate and is filled in place,
        /// after which SUTypedValueGetType selects which typed getter to call.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUAttributeDictionaryGetValue(SUAttributeDictionaryRef attributeDictionary, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, ref SUTypedValueRef typedValue);
        SUResult INativeApi.SUAttributeDictionaryGetValue(SUAttributeDictionaryRef attributeDictionary, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, ref SUTypedValueRef typedValue) => SUAttributeDictionaryGetValue(attributeDictionary, name, ref typedValue);

        /// <summary>
        /// First half of a count-then-fill pair: this count sizes the array handed to
        /// SUAttributeDictionaryGetKeys.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUAttributeDictionaryGetNumKeys(SUAttributeDictionaryRef dictionary, out long count);
        SUResult INativeApi.SUAttributeDictionaryGetNumKeys(SUAttributeDictionaryRef dictionary, out long count) => SUAttributeDictionaryGetNumKeys(dictionary, out count);

        /// <summary>
        /// keys is [In, Out] rather than [Out] because each element must already be a string
        /// created with SUStringCreate before the call, so the handles travel in as well as come
        /// back filled; len is the array's length and count receives how many keys were written.
        /// Example: a count of 3 means creating three strings, passing len 3 and releasing all
        /// three afterwards.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUAttributeDictionaryGetKeys(SUAttributeDictionaryRef dictionary, long len, [In, Out] SUStringRef[] keys, out long count);
        SUResult INativeApi.SUAttributeDictionaryGetKeys(SUAttributeDictionaryRef dictionary, long len, [In, Out] SUStringRef[] keys, out long count) => SUAttributeDictionaryGetKeys(dictionary, len, keys, out count);

        /// <summary>
        /// A component definition can be viewed as an entity here or as a drawing element below,
        /// which gives access to the attribute calls or to the material, layer and hidden calls
        /// respectively.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUEntityRef SUComponentDefinitionToEntity(SUComponentDefinitionRef componentDefinition);
        SUEntityRef INativeApi.SUComponentDefinitionToEntity(SUComponentDefinitionRef componentDefinition) => SUComponentDefinitionToEntity(componentDefinition);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUDrawingElementRef SUComponentDefinitionToDrawingElement(SUComponentDefinitionRef componentDefinition);
        SUDrawingElementRef INativeApi.SUComponentDefinitionToDrawingElement(SUComponentDefinitionRef componentDefinition) => SUComponentDefinitionToDrawingElement(componentDefinition);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUComponentDefinitionGetName(SUComponentDefinitionRef componentDefinition, ref SUStringRef name);
        SUResult INativeApi.SUComponentDefinitionGetName(SUComponentDefinitionRef componentDefinition, ref SUStringRef name) => SUComponentDefinitionGetName(componentDefinition, ref name);

        /// <summary>
        /// Yields the definition's own entity collection, which the SUEntities calls further down
        /// walk for faces, groups and instances, the same path used for a model's or a group's
        /// entities.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUComponentDefinitionGetEntities(SUComponentDefinitionRef componentDefinition, out SUEntitiesRef entities);
        SUResult INativeApi.SUComponentDefinitionGetEntities(SUComponentDefinitionRef componentDefinition, out SUEntitiesRef entities) => SUComponentDefinitionGetEntities(componentDefinition, out entities);

        /// <summary>
        /// SUComponentBehavior is received as a whole struct, so its managed layout has to match
        /// the native one field for field.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUComponentDefinitionGetBehavior(SUComponentDefinitionRef componentDefinition, out SUComponentBehavior behavior);
        SUResult INativeApi.SUComponentDefinitionGetBehavior(SUComponentDefinitionRef componentDefinition, out SUComponentBehavior behavior) => SUComponentDefinitionGetBehavior(componentDefinition, out behavior);

        /// <summary>
        /// dvec3 receives each native three-double point or vector directly, so its fields x, y and
        /// z must lie in the same order and size as the native struct; position and target are
        /// points, and upVector is a direction.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUCameraGetOrientation(SUCameraRef camera, out dvec3 position, out dvec3 target, out dvec3 upVector);
        SUResult INativeApi.SUCameraGetOrientation(SUCameraRef camera, out dvec3 position, out dvec3 target, out dvec3 upVector) => SUCameraGetOrientation(camera, out position, out target, out upVector);

        /// <summary>
        /// Pairs with SUCameraGetFOVIsHeight, which tells whether this angle spans the view's
        /// height or its width, and with SUCameraGetPerspective, since the angle belongs to
        /// perspective projection.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUCameraGetPerspectiveFrustumFOV(SUCameraRef camera, out double fov);
        SUResult INativeApi.SUCameraGetPerspectiveFrustumFOV(SUCameraRef camera, out double fov) => SUCameraGetPerspectiveFrustumFOV(camera, out fov);

        /// <summary>
        /// The ratio is width over height, so a 1920 by 1080 viewport gives about 1.78; together
        /// with the field-of-view flag, it lets an angle measured on one axis be converted to the
        /// other.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUCameraGetAspectRatio(SUCameraRef camera, out double aspectRatio);
        SUResult INativeApi.SUCameraGetAspectRatio(SUCameraRef camera, out double aspectRatio) => SUCameraGetAspectRatio(camera, out aspectRatio);

        /// <summary>
        /// MarshalAs I1 reads the native one-byte bool; without it, the default four-byte Win32
        /// BOOL marshalling would read three extra bytes and could turn a false value into true.
        /// Every bool out parameter below carries the same attribute on its extern declaration,
        /// because that is where marshalling happens.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUCameraGetPerspective(SUCameraRef camera, [MarshalAs(UnmanagedType.I1)] out bool perspective);
        SUResult INativeApi.SUCameraGetPerspective(SUCameraRef camera, out bool perspective) => SUCameraGetPerspective(camera, out perspective);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUCameraGetFOVIsHeight(SUCameraRef camera, [MarshalAs(UnmanagedType.I1)] out bool isFovHeight);
        SUResult INativeApi.SUCameraGetFOVIsHeight(SUCameraRef camera, out bool isFovHeight) => SUCameraGetFOVIsHeight(camera, out isFovHeight);

        /// <summary>
        /// Returns the viewing direction as a dvec3 vector, a separate read from the position and
        /// target given by SUCameraGetOrientation.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUCameraGetDirection(SUCameraRef camera, out dvec3 direction);
        SUResult INativeApi.SUCameraGetDirection(SUCameraRef camera, out dvec3 direction) => SUCameraGetDirection(camera, out direction);

        /// <summary>
        /// An instance converts to an entity for its ID and attribute dictionaries, and to a
        /// drawing element for its own material, layer and hidden flag.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUEntityRef SUComponentInstanceToEntity(SUComponentInstanceRef instance);
        SUEntityRef INativeApi.SUComponentInstanceToEntity(SUComponentInstanceRef instance) => SUComponentInstanceToEntity(instance);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUDrawingElementRef SUComponentInstanceToDrawingElement(SUComponentInstanceRef instance);
        SUDrawingElementRef INativeApi.SUComponentInstanceToDrawingElement(SUComponentInstanceRef instance) => SUComponentInstanceToDrawingElement(instance);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUComponentInstanceGetName(SUComponentInstanceRef instance, ref SUStringRef name);
        SUResult INativeApi.SUComponentInstanceGetName(SUComponentInstanceRef instance, ref SUStringRef name) => SUComponentInstanceGetName(instance, ref name);

        /// <summary>
        /// SUTransformation is received by value as a whole struct holding the instance's
        /// placement; combining it with the transforms of enclosing instances is left to the
        /// caller.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUComponentInstanceGetTransform(SUComponentInstanceRef instance, out SUTransformation transform);
        SUResult INativeApi.SUComponentInstanceGetTransform(SUComponentInstanceRef instance, out SUTransformation transform) => SUComponentInstanceGetTransform(instance, out transform);

        /// <summary>
        /// Gives the definition shared by every instance placed from it, so walking geometry goes
        /// from the instance, to this definition, to SUComponentDefinitionGetEntities.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUComponentInstanceGetDefinition(SUComponentInstanceRef instance, out SUComponentDefinitionRef component);
        SUResult INativeApi.SUComponentInstanceGetDefinition(SUComponentInstanceRef instance, out SUComponentDefinitionRef component) => SUComponentInstanceGetDefinition(instance, out component);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUEntityRef SUDrawingElementToEntity(SUDrawingElementRef elem);
        SUEntityRef INativeApi.SUDrawingElementToEntity(SUDrawingElementRef elem) => SUDrawingElementToEntity(elem);

        /// <summary>
        /// Reads the material assigned to the element as a whole; faces also have their own front
        /// and back materials further down.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUDrawingElementGetMaterial(SUDrawingElementRef elem, out SUMaterialRef material);
        SUResult INativeApi.SUDrawingElementGetMaterial(SUDrawingElementRef elem, out SUMaterialRef material) => SUDrawingElementGetMaterial(elem, out material);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUDrawingElementGetLayer(SUDrawingElementRef elem, out SULayerRef layer);
        SUResult INativeApi.SUDrawingElementGetLayer(SUDrawingElementRef elem, out SULayerRef layer) => SUDrawingElementGetLayer(elem, out layer);

        /// <summary>
        /// Reads whether the element itself is hidden; layer and layer-folder visibility are read
        /// separately through the SULayer and SULayerFolder calls.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUDrawingElementGetHidden(SUDrawingElementRef elem, [MarshalAs(UnmanagedType.I1)] out bool isHidden);
        SUResult INativeApi.SUDrawingElementGetHidden(SUDrawingElementRef elem, out bool isHidden) => SUDrawingElementGetHidden(elem, out isHidden);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUEntitiesGetBoundingBox(SUEntitiesRef entities, out SUBoundingBox3D boundingBox);
        SUResult INativeApi.SUEntitiesGetBoundingBox(SUEntitiesRef entities, out SUBoundingBox3D boundingBox) => SUEntitiesGetBoundingBox(entities, out boundingBox);

        /// <summary>
        /// Each SUEntitiesGetNum call sizes the array for the Get call right after it; faces,
        /// groups and instances each have their own pair, and len tells the native side how many
        /// slots the array has.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUEntitiesGetNumFaces(SUEntitiesRef entities, out long count);
        SUResult INativeApi.SUEntitiesGetNumFaces(SUEntitiesRef entities, out long count) => SUEntitiesGetNumFaces(entities, out count);

        /// <summary>
        /// faces is [Out] only: the native side fills each slot with a handle, so the elements need
        /// no preparation, unlike the string array of SUAttributeDictionaryGetKeys, and count
        /// reports how many were written.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUEntitiesGetFaces(SUEntitiesRef entities, long len, [Out] SUFaceRef[] faces, out long count);
        SUResult INativeApi.SUEntitiesGetFaces(SUEntitiesRef entities, long len, [Out] SUFaceRef[] faces, out long count) => SUEntitiesGetFaces(entities, len, faces, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUEntitiesGetNumGroups(SUEntitiesRef entities, out long count);
        SUResult INativeApi.SUEntitiesGetNumGroups(SUEntitiesRef entities, out long count) => SUEntitiesGetNumGroups(entities, out count);

        /// <summary>
        /// Group handles returned here convert further down to entities, drawing elements and
        /// component instances.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUEntitiesGetGroups(SUEntitiesRef entities, long len, [Out] SUGroupRef[] groups, out long count);
        SUResult INativeApi.SUEntitiesGetGroups(SUEntitiesRef entities, long len, [Out] SUGroupRef[] groups, out long count) => SUEntitiesGetGroups(entities, len, groups, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUEntitiesGetNumInstances(SUEntitiesRef entities, out long count);
        SUResult INativeApi.SUEntitiesGetNumInstances(SUEntitiesRef entities, out long count) => SUEntitiesGetNumInstances(entities, out count);

        /// <summary>
        /// Only component instances come back here; groups in the same collection come from
        /// SUEntitiesGetGroups.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUEntitiesGetInstances(SUEntitiesRef entities, long len, [Out] SUComponentInstanceRef[] instances, out long count);
        SUResult INativeApi.SUEntitiesGetInstances(SUEntitiesRef entities, long len, [Out] SUComponentInstanceRef[] instances, out long count) => SUEntitiesGetInstances(entities, len, instances, out count);

        /// <summary>
        /// id is a 32-bit int read through the entity handle, so any element converted with a
        /// ToEntity call can be identified this way.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUEntityGetID(SUEntityRef elem, out int id);
        SUResult INativeApi.SUEntityGetID(SUEntityRef elem, out int id) => SUEntityGetID(elem, out id);

        /// <summary>
        /// Count-then-fill pair for the dictionaries attached to one entity; the array passed to
        /// the next call is sized from this count.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUEntityGetNumAttributeDictionaries(SUEntityRef elem, out long count);
        SUResult INativeApi.SUEntityGetNumAttributeDictionaries(SUEntityRef elem, out long count) => SUEntityGetNumAttributeDictionaries(elem, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUEntityGetAttributeDictionaries(SUEntityRef elem, long len, [Out] SUAttributeDictionaryRef[] attributeDictionaries, out long count);
        SUResult INativeApi.SUEntityGetAttributeDictionaries(SUEntityRef elem, long len, [Out] SUAttributeDictionaryRef[] attributeDictionaries, out long count) => SUEntityGetAttributeDictionaries(elem, len, attributeDictionaries, out count);

        /// <summary>
        /// Looks a dictionary up by a name marshalled as UTF-8; the returned handle is then read
        /// with the SUAttributeDictionary calls at the top.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUEntityGetAttributeDictionary(SUEntityRef elem, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, out SUAttributeDictionaryRef attributeDictionary);
        SUResult INativeApi.SUEntityGetAttributeDictionary(SUEntityRef elem, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, out SUAttributeDictionaryRef attributeDictionary) => SUEntityGetAttributeDictionary(elem, name, out attributeDictionary);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUEntityRef SUFaceToEntity(SUFaceRef face);
        SUEntityRef INativeApi.SUFaceToEntity(SUFaceRef face) => SUFaceToEntity(face);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUDrawingElementRef SUFaceToDrawingElement(SUFaceRef face);
        SUDrawingElementRef INativeApi.SUFaceToDrawingElement(SUFaceRef face) => SUFaceToDrawingElement(face);

        /// <summary>
        /// A face carries separate front and back materials, and either may be absent, so the
        /// returned SUResult must be checked before the handle is used.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUFaceGetFrontMaterial(SUFaceRef face, out SUMaterialRef material);
        SUResult INativeApi.SUFaceGetFrontMaterial(SUFaceRef face, out SUMaterialRef material) => SUFaceGetFrontMaterial(face, out material);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUFaceGetBackMaterial(SUFaceRef face, out SUMaterialRef material);
        SUResult INativeApi.SUFaceGetBackMaterial(SUFaceRef face, out SUMaterialRef material) => SUFaceGetBackMaterial(face, out material);

        /// <summary>
        /// A group can be viewed as an entity, a drawing element or a component instance; the last
        /// view lets group data pass through the SUComponentInstance calls, such as
        /// SUComponentInstanceGetDefinition.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUEntityRef SUGroupToEntity(SUGroupRef group);
        SUEntityRef INativeApi.SUGroupToEntity(SUGroupRef group) => SUGroupToEntity(group);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUDrawingElementRef SUGroupToDrawingElement(SUGroupRef group);
        SUDrawingElementRef INativeApi.SUGroupToDrawingElement(SUGroupRef group) => SUGroupToDrawingElement(group);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUComponentInstanceRef SUGroupToComponentInstance(SUGroupRef group);
        SUComponentInstanceRef INativeApi.SUGroupToComponentInstance(SUGroupRef group) => SUGroupToComponentInstance(group);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUGroupGetName(SUGroupRef group, ref SUStringRef name);
        SUResult INativeApi.SUGroupGetName(SUGroupRef group, ref SUStringRef name) => SUGroupGetName(group, ref name);

        /// <summary>
        /// A group carries its own transform and entities directly, so it can be walked without
        /// going through a definition.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUGroupGetTransform(SUGroupRef group, out SUTransformation transform);
        SUResult INativeApi.SUGroupGetTransform(SUGroupRef group, out SUTransformation transform) => SUGroupGetTransform(group, out transform);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUGroupGetEntities(SUGroupRef group, out SUEntitiesRef entities);
        SUResult INativeApi.SUGroupGetEntities(SUGroupRef group, out SUEntitiesRef entities) => SUGroupGetEntities(group, out entities);

        /// <summary>
        /// Creates an image rep that the caller owns; it is the object SUTextureGetImageRep fills
        /// further down, and it must be passed to SUImageRepRelease once read.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUImageRepCreate(out SUImageRepRef image);
        SUResult INativeApi.SUImageRepCreate(out SUImageRepRef image) => SUImageRepCreate(out image);

        /// <summary>
        /// ref lets the native release update the caller's handle variable after freeing it.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUImageRepRelease(ref SUImageRepRef image);
        SUResult INativeApi.SUImageRepRelease(ref SUImageRepRef image) => SUImageRepRelease(ref image);

        /// <summary>
        /// Width and height are in pixels and are read before the data, so the caller knows the
        /// image's shape.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUImageRepGetPixelDimensions(SUImageRepRef image, out long width, out long height);
        SUResult INativeApi.SUImageRepGetPixelDimensions(SUImageRepRef image, out long width, out long height) => SUImageRepGetPixelDimensions(image, out width, out height);

        /// <summary>
        /// dataSize is the byte count the buffer for SUImageRepGetData must hold; bitsPerPixel
        /// gives the bytes per pixel, so 32 bits means 4 bytes.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUImageRepGetDataSize(SUImageRepRef image, out long dataSize, out long bitsPerPixel);
        SUResult INativeApi.SUImageRepGetDataSize(SUImageRepRef image, out long dataSize, out long bitsPerPixel) => SUImageRepGetDataSize(image, out dataSize, out bitsPerPixel);

        /// <summary>
        /// Rows may end in padding bytes, so the stride in bytes is width × bitsPerPixel / 8 plus
        /// rowPadding; for example, 3 pixels at 24 bits give 9 bytes, and a padding of 3 makes each
        /// row 12 bytes long.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUImageRepGetRowPadding(SUImageRepRef image, out long rowPadding);
        SUResult INativeApi.SUImageRepGetRowPadding(SUImageRepRef image, out long rowPadding) => SUImageRepGetRowPadding(image, out rowPadding);

        /// <summary>
        /// pixelData is [Out], so the runtime copies the native bytes back into the managed array,
        /// whose length has to be at least the dataSize from SUImageRepGetDataSize.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUImageRepGetData(SUImageRepRef image, long dataSize, [Out] byte[] pixelData);
        SUResult INativeApi.SUImageRepGetData(SUImageRepRef image, long dataSize, [Out] byte[] pixelData) => SUImageRepGetData(image, dataSize, pixelData);

        /// <summary>
        /// Layer folders form a tree: each folder lists its layers and child folders through the
        /// count-then-fill pairs below, and both folders and layers report their parent, so the
        /// tree can be walked in either direction.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUEntityRef SULayerFolderToEntity(SULayerFolderRef layerFolder);
        SUEntityRef INativeApi.SULayerFolderToEntity(SULayerFolderRef layerFolder) => SULayerFolderToEntity(layerFolder);

        /// <summary>
        /// Count-then-fill pair for the layers directly inside this folder; the count becomes the
        /// length passed to SULayerFolderGetLayers.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SULayerFolderGetNumLayers(SULayerFolderRef layerFolder, out long numberOfLayers);
        SUResult INativeApi.SULayerFolderGetNumLayers(SULayerFolderRef layerFolder, out long numberOfLayers) => SULayerFolderGetNumLayers(layerFolder, out numberOfLayers);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SULayerFolderGetLayers(SULayerFolderRef layerFolder, long length, [Out] SULayerRef[] layers, out long count);
        SUResult INativeApi.SULayerFolderGetLayers(SULayerFolderRef layerFolder, long length, [Out] SULayerRef[] layers, out long count) => SULayerFolderGetLayers(layerFolder, length, layers, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SULayerFolderGetNumLayerFolders(SULayerFolderRef layerFolder, out long numberOfLayerFolders);
        SUResult INativeApi.SULayerFolderGetNumLayerFolders(SULayerFolderRef layerFolder, out long numberOfLayerFolders) => SULayerFolderGetNumLayerFolders(layerFolder, out numberOfLayerFolders);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SULayerFolderGetLayerFolders(SULayerFolderRef layerFolder, long length, [Out] SULayerFolderRef[] layerFolders, out long count);
        SUResult INativeApi.SULayerFolderGetLayerFolders(SULayerFolderRef layerFolder, long length, [Out] SULayerFolderRef[] layerFolders, out long count) => SULayerFolderGetLayerFolders(layerFolder, length, layerFolders, out count);

        /// <summary>
        /// Reads the parent of a folder; together with SULayerGetParentLayerFolder, this lets a
        /// layer's full folder path be rebuilt from the layer upward.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SULayerFolderGetParentLayerFolder(SULayerFolderRef layerFolder, out SULayerFolderRef parentFolder);
        SUResult INativeApi.SULayerFolderGetParentLayerFolder(SULayerFolderRef layerFolder, out SULayerFolderRef parentFolder) => SULayerFolderGetParentLayerFolder(layerFolder, out parentFolder);

        /// <summary>
        /// A folder's visibility flag is read separately from each layer's own flag, which comes
        /// from SULayerGetVisibility.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SULayerFolderGetVisibility(SULayerFolderRef layerFolder, [MarshalAs(UnmanagedType.I1)] out bool isVisible);
        SUResult INativeApi.SULayerFolderGetVisibility(SULayerFolderRef layerFolder, out bool isVisible) => SULayerFolderGetVisibility(layerFolder, out isVisible);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUEntityRef SULayerToEntity(SULayerRef layer);
        SUEntityRef INativeApi.SULayerToEntity(SULayerRef layer) => SULayerToEntity(layer);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SULayerGetName(SULayerRef layer, ref SUStringRef name);
        SUResult INativeApi.SULayerGetName(SULayerRef layer, ref SUStringRef name) => SULayerGetName(layer, ref name);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SULayerGetVisibility(SULayerRef layer, [MarshalAs(UnmanagedType.I1)] out bool isVisible);
        SUResult INativeApi.SULayerGetVisibility(SULayerRef layer, out bool isVisible) => SULayerGetVisibility(layer, out isVisible);

        /// <summary>
        /// The SUResult tells whether the layer sits in a folder at all, and only then is
        /// parentFolder a usable handle.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SULayerGetParentLayerFolder(SULayerRef layer, out SULayerFolderRef parentFolder);
        SUResult INativeApi.SULayerGetParentLayerFolder(SULayerRef layer, out SULayerFolderRef parentFolder) => SULayerGetParentLayerFolder(layer, out parentFolder);

        /// <summary>
        /// A material converts to an entity so its ID and attribute dictionaries can be read like
        /// those of any other element.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUEntityRef SUMaterialToEntity(SUMaterialRef material);
        SUEntityRef INativeApi.SUMaterialToEntity(SUMaterialRef material) => SUMaterialToEntity(material);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMaterialGetName(SUMaterialRef material, ref SUStringRef name);
        SUResult INativeApi.SUMaterialGetName(SUMaterialRef material, ref SUStringRef name) => SUMaterialGetName(material, ref name);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMaterialGetColor(SUMaterialRef material, out SUColor color);
        SUResult INativeApi.SUMaterialGetColor(SUMaterialRef material, out SUColor color) => SUMaterialGetColor(material, out color);

        /// <summary>
        /// Not every material has a texture, so the SUResult decides whether texture holds a usable
        /// handle.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMaterialGetTexture(SUMaterialRef material, out SUTextureRef texture);
        SUResult INativeApi.SUMaterialGetTexture(SUMaterialRef material, out SUTextureRef texture) => SUMaterialGetTexture(material, out texture);

        /// <summary>
        /// alpha is the opacity as a double; SUMaterialGetUseOpacity below reports whether the
        /// material applies it.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMaterialGetOpacity(SUMaterialRef material, out double alpha);
        SUResult INativeApi.SUMaterialGetOpacity(SUMaterialRef material, out double alpha) => SUMaterialGetOpacity(material, out alpha);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMaterialGetUseOpacity(SUMaterialRef material, [MarshalAs(UnmanagedType.I1)] out bool useOpacity);
        SUResult INativeApi.SUMaterialGetUseOpacity(SUMaterialRef material, out bool useOpacity) => SUMaterialGetUseOpacity(material, out useOpacity);

        /// <summary>
        /// The SUMaterialType enum is received directly, so its underlying values must match the
        /// native enum.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMaterialGetType(SUMaterialRef material, out SUMaterialType type);
        SUResult INativeApi.SUMaterialGetType(SUMaterialRef material, out SUMaterialType type) => SUMaterialGetType(material, out type);

        /// <summary>
        /// The output handle comes first and the face second, matching the native signature; the
        /// helper triangulates the face and belongs to the caller until SUMeshHelperRelease.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMeshHelperCreate(out SUMeshHelperRef mesh, SUFaceRef face);
        SUResult INativeApi.SUMeshHelperCreate(out SUMeshHelperRef mesh, SUFaceRef face) => SUMeshHelperCreate(out mesh, face);

        /// <summary>
        /// Releases the helper made by SUMeshHelperCreate; the arrays already read from it stay
        /// valid because [Out] copied them into managed memory.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMeshHelperRelease(ref SUMeshHelperRef mesh);
        SUResult INativeApi.SUMeshHelperRelease(ref SUMeshHelperRef mesh) => SUMeshHelperRelease(ref mesh);

        /// <summary>
        /// Two counts size the arrays read next: vertex indices take three entries per triangle, so
        /// 4 triangles need 12, while vertices, normals and both STQ arrays take one entry per
        /// vertex.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMeshHelperGetNumTriangles(SUMeshHelperRef mesh, out long count);
        SUResult INativeApi.SUMeshHelperGetNumTriangles(SUMeshHelperRef mesh, out long count) => SUMeshHelperGetNumTriangles(mesh, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMeshHelperGetNumVertices(SUMeshHelperRef mesh, out long count);
        SUResult INativeApi.SUMeshHelperGetNumVertices(SUMeshHelperRef mesh, out long count) => SUMeshHelperGetNumVertices(mesh, out count);

        /// <summary>
        /// Each index is a 64-bit long pointing into the vertex array, and each run of three forms
        /// one triangle, so indices 0, 1, 2 followed by 2, 1, 3 describe two triangles sharing an
        /// edge.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMeshHelperGetVertexIndices(SUMeshHelperRef mesh, long len, [Out] long[] indices, out long count);
        SUResult INativeApi.SUMeshHelperGetVertexIndices(SUMeshHelperRef mesh, long len, [Out] long[] indices, out long count) => SUMeshHelperGetVertexIndices(mesh, len, indices, out count);

        /// <summary>
        /// Vertex positions arrive as dvec3 points in the order the indices refer to.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMeshHelperGetVertices(SUMeshHelperRef mesh, long len, [Out] dvec3[] vertices, out long count);
        SUResult INativeApi.SUMeshHelperGetVertices(SUMeshHelperRef mesh, long len, [Out] dvec3[] vertices, out long count) => SUMeshHelperGetVertices(mesh, len, vertices, out count);

        /// <summary>
        /// Each dvec3 holds s, t and q for one vertex, and the texture coordinates are s/q and t/q,
        /// so (2, 1, 2) maps to (1, 0.5); front and back sides have separate arrays because their
        /// materials can differ.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMeshHelperGetFrontSTQCoords(SUMeshHelperRef mesh, long len, [Out] dvec3[] stq, out long count);
        SUResult INativeApi.SUMeshHelperGetFrontSTQCoords(SUMeshHelperRef mesh, long len, [Out] dvec3[] stq, out long count) => SUMeshHelperGetFrontSTQCoords(mesh, len, stq, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMeshHelperGetBackSTQCoords(SUMeshHelperRef mesh, long len, [Out] dvec3[] stq, out long count);
        SUResult INativeApi.SUMeshHelperGetBackSTQCoords(SUMeshHelperRef mesh, long len, [Out] dvec3[] stq, out long count) => SUMeshHelperGetBackSTQCoords(mesh, len, stq, out count);

        /// <summary>
        /// One normal per vertex, aligned with the vertex array by index.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUMeshHelperGetNormals(SUMeshHelperRef mesh, long len, [Out] dvec3[] normals, out long count);
        SUResult INativeApi.SUMeshHelperGetNormals(SUMeshHelperRef mesh, long len, [Out] dvec3[] normals, out long count) => SUMeshHelperGetNormals(mesh, len, normals, out count);

        /// <summary>
        /// filePath goes to the library as UTF-8, so paths with non-ASCII characters arrive intact;
        /// on success, the model handle belongs to the caller until SUModelRelease.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelCreateFromFile(out SUModelRef model, [MarshalAs(UnmanagedType.LPUTF8Str)] string filePath);
        SUResult INativeApi.SUModelCreateFromFile(out SUModelRef model, [MarshalAs(UnmanagedType.LPUTF8Str)] string filePath) => SUModelCreateFromFile(out model, filePath);

        /// <summary>
        /// Releasing the model ends every handle reached through it, such as its entities,
        /// materials and scenes, so none of them may be used afterwards.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelRelease(ref SUModelRef model);
        SUResult INativeApi.SUModelRelease(ref SUModelRef model) => SUModelRelease(ref model);

        /// <summary>
        /// The model's top-level entity collection is the root for walking geometry through the
        /// SUEntities calls.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetEntities(SUModelRef model, out SUEntitiesRef entities);
        SUResult INativeApi.SUModelGetEntities(SUModelRef model, out SUEntitiesRef entities) => SUModelGetEntities(model, out entities);

        /// <summary>
        /// Count-then-fill pairs follow for the model's materials, attribute dictionaries,
        /// component definitions, group definitions and scenes, and each array is sized from the
        /// count call before it.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetNumMaterials(SUModelRef model, out long count);
        SUResult INativeApi.SUModelGetNumMaterials(SUModelRef model, out long count) => SUModelGetNumMaterials(model, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetMaterials(SUModelRef model, long len, [Out] SUMaterialRef[] materials, out long count);
        SUResult INativeApi.SUModelGetMaterials(SUModelRef model, long len, [Out] SUMaterialRef[] materials, out long count) => SUModelGetMaterials(model, len, materials, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetNumAttributeDictionaries(SUModelRef model, out long count);
        SUResult INativeApi.SUModelGetNumAttributeDictionaries(SUModelRef model, out long count) => SUModelGetNumAttributeDictionaries(model, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetAttributeDictionaries(SUModelRef model, long len, [Out] SUAttributeDictionaryRef[] dictionaries, out long count);
        SUResult INativeApi.SUModelGetAttributeDictionaries(SUModelRef model, long len, [Out] SUAttributeDictionaryRef[] dictionaries, out long count) => SUModelGetAttributeDictionaries(model, len, dictionaries, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetNumComponentDefinitions(SUModelRef model, out long count);
        SUResult INativeApi.SUModelGetNumComponentDefinitions(SUModelRef model, out long count) => SUModelGetNumComponentDefinitions(model, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetComponentDefinitions(SUModelRef model, long len, [Out] SUComponentDefinitionRef[] definitions, out long count);
        SUResult INativeApi.SUModelGetComponentDefinitions(SUModelRef model, long len, [Out] SUComponentDefinitionRef[] definitions, out long count) => SUModelGetComponentDefinitions(model, len, definitions, out count);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetNumGroupDefinitions(SUModelRef model, out long count);
        SUResult INativeApi.SUModelGetNumGroupDefinitions(SUModelRef model, out long count) => SUModelGetNumGroupDefinitions(model, out count);

        /// <summary>
        /// Group definitions come back as SUComponentDefinitionRef handles, so the same definition
        /// calls read them.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetGroupDefinitions(SUModelRef model, long len, [Out] SUComponentDefinitionRef[] definitions, out long count);
        SUResult INativeApi.SUModelGetGroupDefinitions(SUModelRef model, long len, [Out] SUComponentDefinitionRef[] definitions, out long count) => SUModelGetGroupDefinitions(model, len, definitions, out count);

        /// <summary>
        /// len is the capacity of layers, and count receives how many handles were written.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetLayers(SUModelRef model, long len, [Out] SULayerRef[] layers, out long count);
        SUResult INativeApi.SUModelGetLayers(SUModelRef model, long len, [Out] SULayerRef[] layers, out long count) => SUModelGetLayers(model, len, layers, out count);

        /// <summary>
        /// The model's current camera is read with the SUCamera calls above; scenes can carry their
        /// own through SUSceneGetCamera.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetCamera(SUModelRef model, out SUCameraRef camera);
        SUResult INativeApi.SUModelGetCamera(SUModelRef model, out SUCameraRef camera) => SUModelGetCamera(model, out camera);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetNumScenes(SUModelRef model, out long count);
        SUResult INativeApi.SUModelGetNumScenes(SUModelRef model, out long count) => SUModelGetNumScenes(model, out count);

        /// <summary>
        /// Scene handles filled here are read with the SUScene calls below, including each scene's
        /// own camera and shadow info.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetScenes(SUModelRef model, long len, [Out] SUSceneRef[] scenes, out long count);
        SUResult INativeApi.SUModelGetScenes(SUModelRef model, long len, [Out] SUSceneRef[] scenes, out long count) => SUModelGetScenes(model, len, scenes, out count);

        /// <summary>
        /// Shadow settings are read through SUShadowInfoGetValue by key, for the model here and for
        /// each scene through SUSceneGetShadowInfo.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetShadowInfo(SUModelRef model, out SUShadowInfoRef shadowInfo);
        SUResult INativeApi.SUModelGetShadowInfo(SUModelRef model, out SUShadowInfoRef shadowInfo) => SUModelGetShadowInfo(model, out shadowInfo);

        /// <summary>
        /// major, minor and build are 32-bit ints describing the model's version.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetVersion(SUModelRef model, out int major, out int minor, out int build);
        SUResult INativeApi.SUModelGetVersion(SUModelRef model, out int major, out int minor, out int build) => SUModelGetVersion(model, out major, out minor, out build);

        /// <summary>
        /// statistics is [Out], so the native values are copied back into the caller's array, which
        /// must be at least as long as what the native side writes.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUModelGetStatistics(SUModelRef model, [Out] int[] statistics);
        SUResult INativeApi.SUModelGetStatistics(SUModelRef model, [Out] int[] statistics) => SUModelGetStatistics(model, statistics);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUEntityRef SUSceneToEntity(SUSceneRef scene);
        SUEntityRef INativeApi.SUSceneToEntity(SUSceneRef scene) => SUSceneToEntity(scene);

        /// <summary>
        /// Each SUSceneGetUse flag reports whether the scene stores that kind of setting, such as
        /// its camera here or its shadow info below, so the flag is read before the matching value
        /// is relied on.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUSceneGetUseCamera(SUSceneRef scene, [MarshalAs(UnmanagedType.I1)] out bool useCamera);
        SUResult INativeApi.SUSceneGetUseCamera(SUSceneRef scene, out bool useCamera) => SUSceneGetUseCamera(scene, out useCamera);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUSceneGetCamera(SUSceneRef scene, out SUCameraRef camera);
        SUResult INativeApi.SUSceneGetCamera(SUSceneRef scene, out SUCameraRef camera) => SUSceneGetCamera(scene, out camera);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUSceneGetName(SUSceneRef scene, ref SUStringRef name);
        SUResult INativeApi.SUSceneGetName(SUSceneRef scene, ref SUStringRef name) => SUSceneGetName(scene, ref name);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUSceneGetShadowInfo(SUSceneRef scene, out SUShadowInfoRef shadowInfo);
        SUResult INativeApi.SUSceneGetShadowInfo(SUSceneRef scene, out SUShadowInfoRef shadowInfo) => SUSceneGetShadowInfo(scene, out shadowInfo);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUSceneGetUseShadowInfo(SUSceneRef scene, [MarshalAs(UnmanagedType.I1)] out bool useShadowInfo);
        SUResult INativeApi.SUSceneGetUseShadowInfo(SUSceneRef scene, out bool useShadowInfo) => SUSceneGetUseShadowInfo(scene, out useShadowInfo);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUSceneGetUseRenderingOptions(SUSceneRef scene, [MarshalAs(UnmanagedType.I1)] out bool useRenderingOptions);
        SUResult INativeApi.SUSceneGetUseRenderingOptions(SUSceneRef scene, out bool useRenderingOptions) => SUSceneGetUseRenderingOptions(scene, out useRenderingOptions);

        /// <summary>
        /// Three hidden-related flags are bound: a combined one, and separate ones for hidden
        /// geometry and for hidden objects.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUSceneGetUseHidden(SUSceneRef scene, [MarshalAs(UnmanagedType.I1)] out bool useHidden);
        SUResult INativeApi.SUSceneGetUseHidden(SUSceneRef scene, out bool useHidden) => SUSceneGetUseHidden(scene, out useHidden);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUSceneGetUseHiddenGeometry(SUSceneRef scene, [MarshalAs(UnmanagedType.I1)] out bool useHidden);
        SUResult INativeApi.SUSceneGetUseHiddenGeometry(SUSceneRef scene, out bool useHidden) => SUSceneGetUseHiddenGeometry(scene, out useHidden);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUSceneGetUseHiddenObjects(SUSceneRef scene, [MarshalAs(UnmanagedType.I1)] out bool useHidden);
        SUResult INativeApi.SUSceneGetUseHiddenObjects(SUSceneRef scene, out bool useHidden) => SUSceneGetUseHiddenObjects(scene, out useHidden);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUSceneGetUseHiddenLayers(SUSceneRef scene, [MarshalAs(UnmanagedType.I1)] out bool useHiddenLayers);
        SUResult INativeApi.SUSceneGetUseHiddenLayers(SUSceneRef scene, out bool useHiddenLayers) => SUSceneGetUseHiddenLayers(scene, out useHiddenLayers);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUSceneGetUseSectionPlanes(SUSceneRef scene, [MarshalAs(UnmanagedType.I1)] out bool useSectionPlanes);
        SUResult INativeApi.SUSceneGetUseSectionPlanes(SUSceneRef scene, out bool useSectionPlanes) => SUSceneGetUseSectionPlanes(scene, out useSectionPlanes);

        /// <summary>
        /// key is marshalled as UTF-8, and value_out must already come from SUTypedValueCreate,
        /// since the native side fills the existing typed value in place.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUShadowInfoGetValue(SUShadowInfoRef shadow_info, [MarshalAs(UnmanagedType.LPUTF8Str)] string key, ref SUTypedValueRef value_out);
        SUResult INativeApi.SUShadowInfoGetValue(SUShadowInfoRef shadow_info, [MarshalAs(UnmanagedType.LPUTF8Str)] string key, ref SUTypedValueRef value_out) => SUShadowInfoGetValue(shadow_info, key, ref value_out);

        /// <summary>
        /// Creates an empty string handle owned by the caller; the GetName bindings above fill it,
        /// and SUStringRelease frees it.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUStringCreate(out SUStringRef stringRef);
        SUResult INativeApi.SUStringCreate(out SUStringRef stringRef) => SUStringCreate(out stringRef);

        /// <summary>
        /// Every string from SUStringCreate, including each one handed to
        /// SUAttributeDictionaryGetKeys, ends here once read.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUStringRelease(ref SUStringRef stringRef);
        SUResult INativeApi.SUStringRelease(ref SUStringRef stringRef) => SUStringRelease(ref stringRef);

        /// <summary>
        /// The reported length counts UTF-8 bytes without the terminating null, so a buffer of
        /// length + 1 leaves room for it: "abc" gives 3 and needs a 4-byte array.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUStringGetUTF8Length(SUStringRef stringRef, out long length);
        SUResult INativeApi.SUStringGetUTF8Length(SUStringRef stringRef, out long length) => SUStringGetUTF8Length(stringRef, out length);

        /// <summary>
        /// outCharArray is [Out], so the bytes are copied back into the managed array;
        /// outNumberOfCharsCopied tells how many of them count, and the caller decodes them as
        /// UTF-8.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUStringGetUTF8(SUStringRef stringRef, long charArrayLength, [Out] byte[] outCharArray, out long outNumberOfCharsCopied);
        SUResult INativeApi.SUStringGetUTF8(SUStringRef stringRef, long charArrayLength, [Out] byte[] outCharArray, out long outNumberOfCharsCopied) => SUStringGetUTF8(stringRef, charArrayLength, outCharArray, out outNumberOfCharsCopied);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUEntityRef SUTextureToEntity(SUTextureRef texture);
        SUEntityRef INativeApi.SUTextureToEntity(SUTextureRef texture) => SUTextureToEntity(texture);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTextureGetDimensions(SUTextureRef texture, out long width, out long height, out double sScale, out double tScale);
        SUResult INativeApi.SUTextureGetDimensions(SUTextureRef texture, out long width, out long height, out double sScale, out double tScale) => SUTextureGetDimensions(texture, out width, out height, out sScale, out tScale);

        /// <summary>
        /// filePath is passed as UTF-8 like the other path parameters, and the library writes the
        /// texture image to that path.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTextureWriteToFile(SUTextureRef texture, [MarshalAs(UnmanagedType.LPUTF8Str)] string filePath);
        SUResult INativeApi.SUTextureWriteToFile(SUTextureRef texture, [MarshalAs(UnmanagedType.LPUTF8Str)] string filePath) => SUTextureWriteToFile(texture, filePath);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTextureGetFileName(SUTextureRef texture, ref SUStringRef fileName);
        SUResult INativeApi.SUTextureGetFileName(SUTextureRef texture, ref SUStringRef fileName) => SUTextureGetFileName(texture, ref fileName);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTextureGetUseAlphaChannel(SUTextureRef texture, [MarshalAs(UnmanagedType.I1)] out bool alphaChannelUsed);
        SUResult INativeApi.SUTextureGetUseAlphaChannel(SUTextureRef texture, out bool alphaChannelUsed) => SUTextureGetUseAlphaChannel(texture, out alphaChannelUsed);

        /// <summary>
        /// image must already exist from SUImageRepCreate; it is filled in place, read with the
        /// SUImageRep calls and released by the caller, and SUTextureGetColorizedImageRep below
        /// fills an image the same way.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTextureGetImageRep(SUTextureRef texture, ref SUImageRepRef image);
        SUResult INativeApi.SUTextureGetImageRep(SUTextureRef texture, ref SUImageRepRef image) => SUTextureGetImageRep(texture, ref image);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTextureGetColorizedImageRep(SUTextureRef texture, ref SUImageRepRef image);
        SUResult INativeApi.SUTextureGetColorizedImageRep(SUTextureRef texture, ref SUImageRepRef image) => SUTextureGetColorizedImageRep(texture, ref image);

        /// <summary>
        /// A typed value holds one value whose type SUTypedValueGetType reports; the caller creates
        /// it here, passes it to a GetValue call, reads it through the matching getter and then
        /// releases it.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTypedValueCreate(out SUTypedValueRef typedValue);
        SUResult INativeApi.SUTypedValueCreate(out SUTypedValueRef typedValue) => SUTypedValueCreate(out typedValue);

        /// <summary>
        /// Frees a typed value made by SUTypedValueCreate once its value has been read out.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTypedValueRelease(ref SUTypedValueRef typedValue);
        SUResult INativeApi.SUTypedValueRelease(ref SUTypedValueRef typedValue) => SUTypedValueRelease(ref typedValue);

        /// <summary>
        /// SUTypedValueType is received as an enum whose values must match the native ones, and it
        /// picks which of the getters below applies.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTypedValueGetType(SUTypedValueRef typedValue, out SUTypedValueType type);
        SUResult INativeApi.SUTypedValueGetType(SUTypedValueRef typedValue, out SUTypedValueType type) => SUTypedValueGetType(typedValue, out type);

        /// <summary>
        /// Each getter below reads one type; calling one that does not match the stored type
        /// returns an error SUResult rather than converting the value.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTypedValueGetInt32(SUTypedValueRef typedValue, out int int32Value);
        SUResult INativeApi.SUTypedValueGetInt32(SUTypedValueRef typedValue, out int int32Value) => SUTypedValueGetInt32(typedValue, out int32Value);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTypedValueGetDouble(SUTypedValueRef typedValue, out double doubleValue);
        SUResult INativeApi.SUTypedValueGetDouble(SUTypedValueRef typedValue, out double doubleValue) => SUTypedValueGetDouble(typedValue, out doubleValue);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTypedValueGetBool(SUTypedValueRef typedValue, [MarshalAs(UnmanagedType.I1)] out bool boolValue);
        SUResult INativeApi.SUTypedValueGetBool(SUTypedValueRef typedValue, out bool boolValue) => SUTypedValueGetBool(typedValue, out boolValue);

        /// <summary>
        /// The time comes back as a raw 64-bit integer, and turning it into a date is left to the
        /// caller.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTypedValueGetTime(SUTypedValueRef typedValue, out long timeValue);
        SUResult INativeApi.SUTypedValueGetTime(SUTypedValueRef typedValue, out long timeValue) => SUTypedValueGetTime(typedValue, out timeValue);

        /// <summary>
        /// stringValue is ref and must be a string created beforehand with SUStringCreate, as with
        /// the GetName bindings.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTypedValueGetString(SUTypedValueRef typedValue, ref SUStringRef stringValue);
        SUResult INativeApi.SUTypedValueGetString(SUTypedValueRef typedValue, ref SUStringRef stringValue) => SUTypedValueGetString(typedValue, ref stringValue);

        /// <summary>
        /// The vector arrives as a dvec3 with the same three-double layout as in the camera and
        /// mesh bindings.
        /// </summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern SUResult SUTypedValueGetVector3d(SUTypedValueRef typedValue, out dvec3 vector3dValue);
        SUResult INativeApi.SUTypedValueGetVector3d(SUTypedValueRef typedValue, out dvec3 vector3dValue) => SUTypedValueGetVector3d(typedValue, out vector3dValue);
    }
}
