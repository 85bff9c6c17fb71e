/*
 * Gathers the render-queue event handlers of a NativeRenderQueueObserver into one value whose
 * properties are all init-only. The constructor reads each handler from the observer member of the
 * same name and stores it in a matching property, twenty-eight in all. The properties are grouped
 * by listener, camera, change block, heliodon, asset, light, material, object and tessellation
 * events. Because the struct is readonly and has no setters, changing any handler means building a
 * new container.
 */
using Eltador.Sollavex.Plugin.RenderQueue.Transaction;

namespace Eltador.Sollavex.Plugin.Api.Marshaling.Delegates;
/// <summary>
/// Copies every handler from the render-queue observer into one container. It has no explicit
/// layout attribute, so the property order determines how it lines up with the native callback
/// table.
/// </summary>
public readonly struct VgsDelegateContainer
{
    /// <summary>
    /// Listener handlers sit first, so inserting a property anywhere shifts every handler declared
    /// after it one slot later.
    /// </summary>
    public NativeRenderQueueApi.OnListenerSetup OnListenerSetup { get; init; }
    public NativeRenderQueueApi.OnListenerSetdown OnListenerSetdown { get; init; }
    /// <summary>
    /// OnCameraModify uses a VgsDelegates type while its neighbours use NativeRenderQueueApi types,
    /// so changing any property's type means the observer member of the same name must still
    /// convert to it.
    /// </summary>
    public VgsDelegates.OnCameraModify OnCameraModify { get; init; }
    public NativeRenderQueueApi.OnChangeBlockBegin OnChangeBlockBegin { get; init; }
    public NativeRenderQueueApi.OnChangeBlockEnd OnChangeBlockEnd { get; init; }
    public NativeRenderQueueApi.OnHeliodonAdd OnHeliodonAdd { get; init; }
    public NativeRenderQueueApi.OnHeliodonRemove OnHeliodonRemove { get; init; }
    /// <summary>
    /// The three asset handlers share one delegate type, so a swapped assignment still compiles and
    /// goes unnoticed.
    /// </summary>
    public NativeRenderQueueApi.OnAssetChanged OnAssetAdd { get; init; }
    public NativeRenderQueueApi.OnAssetChanged OnAssetModify { get; init; }
    public NativeRenderQueueApi.OnAssetChanged OnAssetRemove { get; init; }
    /// <summary>
    /// Lights get one add and one remove handler but four modify handlers, one each for spot,
    /// point, mesh and IES lights, so each light kind's change arrives through its own property.
    /// </summary>
    public VgsDelegates.OnLightAdd OnLightAdd { get; init; }
    public VgsDelegates.OnLightModifySpot OnLightModifySpot { get; init; }
    public VgsDelegates.OnLightModifyPoint OnLightModifyPoint { get; init; }
    public VgsDelegates.OnLightModifyMesh OnLightModifyMesh { get; init; }
    public VgsDelegates.OnLightModifyIes OnLightModifyIes { get; init; }
    public VgsDelegates.OnLightRemove OnLightRemove { get; init; }
    public VgsDelegates.OnMaterialAdd OnMaterialAdd { get; init; }
    public VgsDelegates.OnMaterialModify OnMaterialModify { get; init; }
    public VgsDelegates.OnMaterialRemove OnMaterialRemove { get; init; }
    public VgsDelegates.OnObjectAdd OnObjectAdd { get; init; }
    public VgsDelegates.OnObjectModifyMaterial OnObjectModifyMaterial { get; init; }
    public VgsDelegates.OnObjectModifyTransform OnObjectModifyTransform { get; init; }
    public VgsDelegates.OnObjectRemove OnObjectRemove { get; init; }
    public VgsDelegates.OnTessellationAdd OnTessellationAdd { get; init; }
    /// <summary>
    /// A tessellation change is split across begin, subpart and end handlers rather than a single
    /// modify handler.
    /// </summary>
    public VgsDelegates.OnTessellationModifyBegin OnTessellationModifyBegin { get; init; }
    public VgsDelegates.OnTessellationModifySubpart OnTessellationModifySubpart { get; init; }
    public VgsDelegates.OnTessellationModifyEnd OnTessellationModifyEnd { get; init; }
    public VgsDelegates.OnTessellationRemove OnTessellationRemove { get; init; }

    /// <summary>
    /// Every field must be assigned here; a handler that is left unset reaches native code as a
    /// null function pointer.
    /// </summary>
    public unsafe VgsDelegateContainer(
        NativeRenderQueueObserver nativeObserver)
    {
        // The order of these assignments does not affect layout; only the property declaration
        // order above does.
        OnListenerSetup = nativeObserver.OnListenerSetup;
        OnListenerSetdown = nativeObserver.OnListenerSetdown;
        OnCameraModify = nativeObserver.OnCameraModify;
        OnChangeBlockBegin = nativeObserver.OnChangeBlockBegin;
        OnChangeBlockEnd = nativeObserver.OnChangeBlockEnd;
        OnHeliodonAdd = nativeObserver.OnHeliodonAdd;
        OnHeliodonRemove = nativeObserver.OnHeliodonRemove;
        OnAssetAdd = nativeObserver.OnAssetAdd;
        OnAssetModify = nativeObserver.OnAssetModify;
        OnAssetRemove = nativeObserver.OnAssetRemove;
        OnLightAdd = nativeObserver.OnLightAdd;
        OnLightModifySpot = nativeObserver.OnLightModifySpot;
        OnLightModifyPoint = nativeObserver.OnLightModifyPoint;
        OnLightModifyMesh = nativeObserver.OnLightModifyMesh;
        OnLightModifyIes = nativeObserver.OnLightModifyIes;
        OnLightRemove = nativeObserver.OnLightRemove;
        OnMaterialAdd = nativeObserver.OnMaterialAdd;
        OnMaterialModify = nativeObserver.OnMaterialModify;
        OnMaterialRemove = nativeObserver.OnMaterialRemove;
        OnObjectAdd = nativeObserver.OnObjectAdd;
        OnObjectModifyMaterial = nativeObserver.OnObjectModifyMaterial;
        OnObjectModifyTransform = nativeObserver.OnObjectModifyTransform;
        OnObjectRemove = nativeObserver.OnObjectRemove;
        // Each tessellation property is read from the observer member with the same name.
        OnTessellationAdd = nativeObserver.OnTessellationAdd;
        OnTessellationModifyBegin = nativeObserver.OnTessellationModifyBegin;
        OnTessellationModifySubpart = nativeObserver.OnTessellationModifySubpart;
        OnTessellationModifyEnd = nativeObserver.OnTessellationModifyEnd;
        OnTessellationRemove = nativeObserver.OnTessellationRemove;
    }
}
