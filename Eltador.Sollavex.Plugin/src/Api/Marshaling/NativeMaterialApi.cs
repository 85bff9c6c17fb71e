/*
 * P/Invoke bindings for reading and writing materials through the native library, plus the structs
 * that cross it. Listing returns a boxed span of MaterialEntry, and each lookup by id returns a
 * BoxedOptional of its own shape. Update and create both send the same triple of native material,
 * Eltador material and attached images. Change notifications arrive through three span callbacks,
 * bundled in MaterialCallbacks and registered with a single SetCallback call.
 */
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeMaterialApi
{
    /// <summary>
    /// All three callbacks are registered together by reference; because native code holds only
    /// their function pointers, the delegates inside must stay referenced on the managed side.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "MaterialApi_SetCallback")]
    public static extern void SetCallback(in MaterialCallbacks callbacks);

    /// <summary>
    /// Returns a BoxedValue, a pointer to a span paired with a cleanup function pointer, not a
    /// managed array.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "MaterialApi_GetAllMaterials")]
    public static extern BoxedValue<UnmanagedSpan<MaterialEntry>> GetAllMaterials(Eltador.Marshaling.Bool fromExternalDocument);

    /// <summary>
    /// The two lookups by the same int id return different shapes: the Sollavex material alone, or
    /// the Eltador material together with its attached images. Both are wrapped in BoxedOptional,
    /// so the result may hold no value.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "MaterialApi_TryGetSollavexMaterial")]
    public static extern BoxedOptional<NativeMaterial> TryGetSollavexMaterial(int id);

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "MaterialApi_TryGetEltadorMaterial")]
    public static extern BoxedOptional<EltadorMaterialWithImages> TryGetEltadorMaterial(int id);

    /// <summary>
    /// Update reports success only as a marshaling Bool and returns no entry.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "MaterialApi_TryUpdateMaterial")]
    public static extern Eltador.Marshaling.Bool TryUpdateMaterial(
        in NativeMaterial nativeMaterial,
        in EltadorMaterial eltadorMaterial,
        in MaterialAttachedImages images);

    /// <summary>
    /// Create takes the same three inputs by reference as update but returns an optional
    /// MaterialEntry, which may hold no value.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "MaterialApi_TryCreateMaterial")]
    public static extern BoxedOptional<MaterialEntry> TryCreateMaterial(
        in NativeMaterial nativeMaterial,
        in EltadorMaterial eltadorMaterial,
        in MaterialAttachedImages images);

    /// <summary>
    /// Callback shape shared by all three material notifications, with the entries arriving as a
    /// span by reference.
    /// </summary>
    public delegate void MaterialEntriesCallback(in UnmanagedSpan<MaterialEntry> entries);

    /// <summary>
    /// Native layout of one material entry; because the layout is sequential, fields must stay in
    /// the order that native code writes them.
    /// </summary>
    public readonly struct MaterialEntry
    {
        public readonly int Id;
        public readonly long ContentHash;
        
        public readonly UnmanagedSpan<char> Name;

        public readonly ColorShader ColorShader;
        public readonly EltadorMaterial Attached;
        public readonly Eltador.Marshaling.Bool HasAttached;

        /// <summary>
        /// This constructor fills only id and name; ContentHash is 0 and ColorShader, Attached and
        /// HasAttached are default values, so an entry built here carries no hash or attached data.
        /// </summary>
        public MaterialEntry(int id, UnmanagedSpan<char> name)
        {
            Id = id;
            ContentHash = 0;
            Name = name;

            ColorShader = new ColorShader();
            Attached = new EltadorMaterial();
            HasAttached = new Eltador.Marshaling.Bool();
        }
    }

    public readonly struct EltadorMaterialWithImages
    {
        public readonly EltadorMaterial EltadorMaterial;
        public readonly MaterialAttachedImages Images;

        /// <summary>
        /// Forwards the caller-supplied name, together with Images, to EltadorMaterial.Unmarshal,
        /// because this struct carries no name of its own.
        /// </summary>
        public Models.EltadorMaterial Unmarshal(string name)
        {
            return EltadorMaterial.Unmarshal(name, Images);
        }
    }

    /// <summary>
    /// Bundles the three callbacks for SetCallback. The constructor order is list changed,
    /// external-documents list changed, then content changed, and all three share one delegate
    /// type, so a swap still compiles.
    /// </summary>
    public readonly struct MaterialCallbacks
    {
        public readonly MaterialEntriesCallback OnMaterialListChanged;
        public readonly MaterialEntriesCallback OnMaterialListFromExternalDocumentsChanged;
        public readonly MaterialEntriesCallback OnMaterialContentChanged;

        public MaterialCallbacks(MaterialEntriesCallback onMaterialListChanged, 
            MaterialEntriesCallback onMaterialListFromExternalDocumentsChanged, 
            MaterialEntriesCallback onMaterialContentChanged)
        {
            OnMaterialListChanged = onMaterialListChanged;
            OnMaterialListFromExternalDocumentsChanged = onMaterialListFromExternalDocumentsChanged;
            OnMaterialContentChanged = onMaterialContentChanged;

        }
    }
}
