/*
 * Declares the contracts through which a plugin exchanges scene, light, material, camera, tool and
 * document data with a host: interfaces whose implementations live elsewhere, enums with explicit
 * integer values, and callback delegates. Delegates marked with the stdcall unmanaged attribute
 * can be marshaled to native function pointers, so managed methods can be handed to native code.
 * Several of these pair an opaque nint environment pointer with a second delegate to invoke.
 * Resolution members share one map type, VgsId to a read-only list of ObjectDefinition, so a map
 * returned by IElementResolver.LookupMap fits ISceneResolver.ResolveScene and
 * IElementResolver.ResolveItems.
 */
namespace MaterialConversion
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;
    using Eltador.Sollavex.Plugin.Models;
    using GlmSharp;
    public interface ISceneResolver
    {
        
        /// <summary>
        /// Turns lights into scene instances, looking up their definitions in the shared VgsId map.
        /// The result is an IEnumerable rather than a list, so callers should not assume a counted
        /// or reusable collection.
        /// </summary>
        System.Collections.Generic.IEnumerable<SceneInstance> ResolveScene(System.Collections.Generic.IEnumerable<LightBase> lights, System.Collections.Generic.IReadOnlyDictionary<Eltador.Sollavex.Plugin.Models.VgsId, System.Collections.Generic.IReadOnlyList<ObjectDefinition>> definitions);
        
        /// <summary>
        /// Checks one MeshLight against the same definitions map. CreateResolved below takes no map
        /// of its own, so this is the member that sees the definitions.
        /// </summary>
        bool IsResolvable(MeshLight light, System.Collections.Generic.IReadOnlyDictionary<Eltador.Sollavex.Plugin.Models.VgsId, System.Collections.Generic.IReadOnlyList<ObjectDefinition>> definitions);
        
        EmissiveResource CreateResolved(MeshLight light);
    }
    /// <summary>
    /// Once marshaled to a native pointer, the delegate instance must stay referenced from managed
    /// code for as long as native code may call it; otherwise the garbage collector can reclaim it.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
    public delegate void EnvironmentCallback(nint envPtr, GetToolIdsDelegate callback);
    public interface IPluginSession
    {
        
        void Initialize(MaterialBase material);
        
        void Subscribe(string name, MaterialDefinition material);
        
        void SelectItem(Eltador.Sollavex.Plugin.Models.VgsId id);
        
        bool IsSelected(Eltador.Sollavex.Plugin.Models.VgsId id);
        
        void Reset();
        
        /// <summary>
        /// Returns a mutable Dictionary keyed by IValue, so key lookups depend on how IValue
        /// implementations define equality.
        /// </summary>
        System.Collections.Generic.Dictionary<IValue, MaterialBundle> GetState();
        
        void SetOption(string key, string value);
    }
    /// <summary>
    /// Has no unmanaged attribute, so it is a plain managed callback; IImageSource comes from
    /// System.Windows.Media.
    /// </summary>
    public delegate void MaterialCallback(IImageSource material);
    /// <summary>
    /// Starts at 1, so default(SamplingQuality), as in an unset field, is 0 and matches no named
    /// member.
    /// </summary>
    public enum SamplingQuality : int
    {
        
        Low = 1,
        
        Medium = 2,
        
        High = 3,
    }
    /// <summary>
    /// Unset is 0, so a field that is never assigned reads as Unset.
    /// </summary>
    public enum ProjectionKind : int
    {
        
        Unset = 0,
        
        Perspective = 1,
        
        Orthographic = 2,
        
        Isometric = 3,
        
        Custom = 4,
    }
    public interface IAsyncExporter
    {
        
        /// <summary>
        /// A failure inside the export surfaces when the returned task is awaited, not when
        /// ExportAsync is called.
        /// </summary>
        System.Threading.Tasks.Task<RenderResult> ExportAsync();
    }
    public enum RenderStatus : int
    {
        
        Idle = 0,
        
        Active = 1,
        
        Closed = 2,
    }
    /// <summary>
    /// C# lets an interface inherit only interfaces, so DocumentStore is an interface here.
    /// ViewChanged delivers DocumentOpenedEventArgs and SceneChanged delivers
    /// DocumentClosedEventArgs.
    /// </summary>
    public interface IViewEvents : DocumentStore
    {
        
        event System.EventHandler<DocumentOpenedEventArgs> ViewChanged;
        
        event System.EventHandler<DocumentClosedEventArgs> SceneChanged;
    }
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
    public delegate void ToolActivatedCallback(System.Guid toolId);
    /// <summary>
    /// Passes the tool id, the opaque environment pointer and a ToolModesCallback. The native side
    /// hands all three back together.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
    public delegate void ToolModeCallback(System.Guid toolId, nint envPtr, ToolModesCallback callback);
    /// <summary>
    /// Default is 0, so an unassigned ExportFormat reads as Default rather than as any concrete
    /// format.
    /// </summary>
    public enum ExportFormat : int
    {
        
        Default = 0,

        Png = 1,
        
        Jpeg = 2,
        
        Exr = 3,
        
        Tiff = 4,
    }
    public interface IToolHandle
    {
        
        void ActivateTool(System.Guid toolId);
    }
    /// <summary>
    /// Member values equal their names, from 0 to 4, so casting an int in that range gives the
    /// matching member.
    /// </summary>
    public enum Priority : int
    {
        
        Zero = 0,
        
        One = 1,
        
        Two = 2,
        
        Three = 3,
        
        Four = 4,
    }
    /// <summary>
    /// The two methods chain, RawImage to Bitmap2 to a WPF BitmapSource, so both steps are needed
    /// to display a raw image in WPF.
    /// </summary>
    public interface IImageConverter
    {
        
        Bitmap2 ConvertImage(Eltador.Sollavex.Plugin.Models.RawImage image);
        
        System.Windows.Media.Imaging.BitmapSource ToBitmapSource(Bitmap2 sollavexBitmap);
    }
    public interface IMeshUploader
    {
        
        /// <summary>
        /// A non-generic EventHandler, so subscribers receive only the sender and EventArgs.
        /// </summary>
        event System.EventHandler Updated;
        
        /// <summary>
        /// Vertices are single-precision vec3 positions, while indices are plain ints passed in a
        /// separate array.
        /// </summary>
        void UploadMesh(System.Guid id, string name, GlmSharp.vec3[] vertices, int[] indices, MaterialHandle material);
    }
    /// <summary>
    /// Objects are addressed by int index in GetObject and RemoveObject. SetTransform uses
    /// GlmSharp's dmat4x3, a double matrix with four columns and three rows.
    /// </summary>
    public interface ISceneContent
    {
        
        System.Collections.Generic.IEnumerable<SceneItem> EnumerateObjects();
        
        Location GetObject(int index);
        
        void SetTransform(GlmSharp.dmat4x3 transform);
        
        double GetScale();
        
        void RemoveObject(int index);
    }
    /// <summary>
    /// Backed by uint with explicit non-sequential constants. Editing a value changes the result of
    /// every cast between uint and FileFormat. Unspecified is 0 and is the default.
    /// </summary>
    public enum FileFormat : uint
    {

        Unspecified = 0U,

        Primary = 1164866371U,
        
        Secondary = 1164866384U,
        
        Tertiary = 1164866390U,
        
        Quaternary = 1164866374U,
    }
    public delegate void EntryCallback(EntryData entry);
    /// <summary>
    /// The array length travels in the separate nuint toolModesSize parameter.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
    public delegate void ToolModesCallback(nint envPtr, ToolbarCommandMode[] toolModes, nuint toolModesSize);
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
    public delegate void ShutdownCallback();
    /// <summary>
    /// Like SamplingQuality, it starts at 1, so the default value 0 has no name.
    /// </summary>
    public enum LayerKind : int
    {
        
        Primary = 1,
        
        Secondary = 2,
        
        Tertiary = 3,
    }
    public interface ICameraSetter
    {
        
        void SetCamera(System.Guid viewId, Eltador.Sollavex.Plugin.Models.SollavexCamera camera);
    }
    /// <summary>
    /// SizeParamIndex = 2 tells the marshaler to take the array length from dataSize, the third
    /// parameter counting from zero. For example, dataSize 16 yields a 16-byte array.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
    public delegate void DataCallback(System.Guid id, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] data, nuint dataSize);
    public interface ICameraReceiver
    {
        
        void ReceiveCamera(System.Guid viewId, Eltador.Sollavex.Plugin.Models.SollavexCamera camera);
    }
    /// <summary>
    /// Group and mode indices are nuint, which is pointer-sized and unsigned. Both the new and the
    /// old mode index are passed, so handlers can compare them.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
    public delegate void ModeChangedCallback(System.Guid toolId, nuint groupId, nuint newModeIndex, nuint oldModeIndex);
    public interface IElementResolver
    {
        
        /// <summary>
        /// Builds the VgsId-to-definitions map from mesh objects, in the shape the resolve members
        /// here and in ISceneResolver take.
        /// </summary>
        System.Collections.Generic.IReadOnlyDictionary<Eltador.Sollavex.Plugin.Models.VgsId, System.Collections.Generic.IReadOnlyList<ObjectDefinition>> LookupMap(System.Collections.Generic.IReadOnlyCollection<MeshObject> meshes);
        
        SceneInstance CreateItem();
        
        System.Collections.Generic.IReadOnlyCollection<SceneInstance> ResolveItems(System.Collections.Generic.IReadOnlyCollection<SceneNode> nodes, System.Collections.Generic.IReadOnlyDictionary<Eltador.Sollavex.Plugin.Models.VgsId, System.Collections.Generic.IReadOnlyList<ObjectDefinition>> definitions);
        
        /// <summary>
        /// Unlike ResolveItems, it takes the definition list for one node rather than the whole
        /// map.
        /// </summary>
        SceneInstance ResolveItem(SceneNode node, System.Collections.Generic.IReadOnlyList<ObjectDefinition> definitions);
        
        /// <summary>
        /// Takes a parent id, its child ids and a definition list, and returns a read-only list of
        /// instances.
        /// </summary>
        System.Collections.Generic.IReadOnlyList<SceneInstance> BuildItems(Eltador.Sollavex.Plugin.Models.VgsId id, Eltador.Sollavex.Plugin.Models.VgsId[] childIds, System.Collections.Generic.IReadOnlyList<ObjectDefinition> definitions);
    }
    public delegate void SceneCallback(SceneItem scene);
    /// <summary>
    /// Off is 0 and is therefore the default.
    /// </summary>
    public enum ToggleState : int
    {
        
        Off = 0,
        
        On = 1,
        
        Auto = 2,
    }
    /// <summary>
    /// Every member takes CallbackMetadata as its first argument. The light members are told apart
    /// only by their last parameter's type: SpotLight, PointLight, DirectionalLight, MeshLight or
    /// IesLight.
    /// </summary>
    public interface IViewportController
    {
        
        void SetMode(CallbackMetadata metadata, ProjectionKind mode);
        
        void RemoveItem(CallbackMetadata metadata);
        
        void SelectItem(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId id);
        
        void DeselectItem(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId id);
        
        void SetItemTransform(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId id, Location location);
        
        void ResetItemTransform(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId id);
        
        void SetItemStyle(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId id, AssetObject asset);
        
        void ApplyItemStyle(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId id, AssetObject asset);
        
        void ClearItemStyle(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId id);
        
        void SetItemOwner(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId lightId);
        
        void SetItemProperty(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId lightId, SpotLight light);
        
        void SetItemFlag(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId lightId, PointLight light);
        
        void SetItemSource(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId lightId, DirectionalLight light);
        
        void SetItemShape(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId lightId, MeshLight light);
        
        void SetItemLayer(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId lightId, IesLight light);
        
        void RemoveItemLayer(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId lightId);
        
        /// <summary>
        /// The material is passed as a Task, so it may still be pending when the call is made.
        /// </summary>
        void SetItemText(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId materialId, string name, System.Threading.Tasks.Task<Material> materialTask);
        
        /// <summary>
        /// Arguments are positional and interleave Bitmap2 maps with double factors: firstFactor
        /// comes between thirdMap and fourthMap. Swapping two arguments of the same type still
        /// compiles, so keep the order exact.
        /// </summary>
        void SetItemMatrix(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId materialId, GlmSharp.dvec4 color, Bitmap2 firstMap, Bitmap2 secondMap, Bitmap2 thirdMap, double firstFactor, Bitmap2 fourthMap, double secondFactor, double thirdFactor);
        
        void ClearItemText(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId materialId);
        
        void LinkItems(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId parentId, Eltador.Sollavex.Plugin.Models.VgsId childId);
        
        void LinkItemGroup(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId parentId, Eltador.Sollavex.Plugin.Models.VgsId[] childIds);
        
        void LinkItemTransform(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId parentId, GlmSharp.dmat4 transform);
        
        void UnlinkItems(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId parentId);
        
        void UnlinkItem(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId childId);
        
        void SetItemMaterials(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId childId, MeshPart[] parts);
        
        void ClearItemMaterials(CallbackMetadata metadata, Eltador.Sollavex.Plugin.Models.VgsId childId);
    }
    /// <summary>
    /// IsVisible is marshaled as one byte (I1) instead of the 4-byte BOOL that a struct field of
    /// type bool gets by default, which keeps the layout at one byte for that field.
    /// </summary>
    public struct ObjectRecord
    {
        
        public System.Guid Id;
        
        public GlmSharp.dmat4 Transform;
        
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        public bool IsVisible;
        
        public MaterialHandle Material;
    }
    public interface ITextStore
    {
        
        /// <summary>
        /// Takes raw image bytes with an ImageQuality and returns a string. ReadWithFallback takes
        /// an already decoded Bitmap2 instead.
        /// </summary>
        string Read(Eltador.Sollavex.Plugin.Models.VgsId materialId, string name, byte[] data, ImageQuality quality);
        
        string ReadWithFallback(Eltador.Sollavex.Plugin.Models.VgsId materialId, string name, Bitmap2 bitmap, ImageQuality quality);
        
        void Flush();
    }
    public interface ICameraTransforms
    {
        
        CameraPlacement GetPosition(Eltador.Sollavex.Plugin.Models.SollavexCamera camera);
        
        ViewAngle GetDirection(Eltador.Sollavex.Plugin.Models.SollavexCamera camera);
        
        GlmSharp.dvec4 GetHomogeneous(Eltador.Sollavex.Plugin.Models.SollavexCamera camera);
        
        CameraPlacement Offset(GlmSharp.dmat4x3 transform, double distance);
        
        GlmSharp.dmat4x3 Interpolate(PerspectiveCameraState camera, double distance);
    }
    public interface IRecordStore
    {
        
        MaterialBundle ReadRecord(EmissiveResource material);
        
        MaterialBundle CreateRecord(SurfaceMaterial material, string firstValue, string secondValue, string thirdValue, string fourthValue);
        
        /// <summary>
        /// Unlike CreateRecord, it starts from a MaterialDefinition and adds a dvec4 tint before
        /// the same four string values.
        /// </summary>
        MaterialBundle CreateBundleWithTint(MaterialDefinition material, GlmSharp.dvec4 tint, string firstValue, string secondValue, string thirdValue, string fourthValue);
        
        /// <summary>
        /// Leaving tint out passes default, which for Nullable&lt;Color&gt; is null, meaning no
        /// tint is supplied.
        /// </summary>
        MaterialDefinition CreateElement(Material source, System.Nullable<System.Windows.Media.Color> tint = default);
        
        void WriteRecord(MaterialDefinition material, Material target);
    }
    public interface IDocumentEvents
    {
        
        /// <summary>
        /// All eight events share DocumentEventArgs, so a handler must be attached to each event it
        /// cares about.
        /// </summary>
        event System.EventHandler<DocumentEventArgs> ViewportChanged;

        event System.EventHandler<DocumentEventArgs> LayerChanged;
        
        event System.EventHandler<DocumentEventArgs> ObjectAdded;
        
        event System.EventHandler<DocumentEventArgs> ObjectRemoved;
        
        event System.EventHandler<DocumentEventArgs> ObjectModified;
        
        event System.EventHandler<DocumentEventArgs> SelectionChanged;
        
        event System.EventHandler<DocumentEventArgs> ToolChanged;
        
        event System.EventHandler<DocumentEventArgs> ModeChanged;
    }
    /// <summary>
    /// Both bool parameters are marshaled as single bytes through I1.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
    public delegate void DocumentEventCallback(EntityKind documentEvent, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] bool documentOpen, string documentPath, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] bool documentSaved);
    public delegate void HeliodonCallback(LocationData heliodon);
    public interface IFormatRegistry
    {
        
        /// <summary>
        /// Returns pairs of Guid and string for one format. SetEntry and RemoveEntry address an
        /// entry by the Guid and FileFormat pair.
        /// </summary>
        System.Collections.Generic.IEnumerable<System.Tuple<System.Guid, string>> EnumerateEntries(FileFormat format);
        
        void SetEntry(System.Guid id, FileFormat format, string value);
        
        void RemoveEntry(System.Guid id, FileFormat format);
    }
    public interface IDocumentLifecycle
    {
        
        event System.EventHandler Loaded;

        event System.EventHandler Saved;
        
        event System.EventHandler Closed;
    }
    /// <summary>
    /// Unlike SamplingQuality, it has None as 0, so the default value is named.
    /// </summary>
    public enum ImageQuality : int
    {
        
        None = 0,
        
        Low = 1,
        
        Medium = 2,
        
        High = 3,
    }
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
    public delegate void ToolCallback(nint envPtr, ToolbarCommand tool);
    public interface ICommandRegistry
    {
        
        /// <summary>
        /// By the Try convention, index is meaningful only when the method returns true.
        /// </summary>
        bool TryGetIndex(System.Guid commandId, out int index);
        
        bool IsRegistered(System.Guid commandId);
        
        bool IsActive(System.Guid commandId);
        
        bool IsLocked(System.Guid commandId);
    }
}
