/*
 * Declares the interfaces and enums through which plugin code reads and edits a SketchUp model,
 * draws into its views and builds toolbars, menus, commands and cursors, with no implementations.
 * Models, entities, pages, layers, materials and views are reached through one another's
 * properties, for example ISketchup.ActiveModel or IEntity.Model, and IEntities.Parent. Most
 * watched objects take observers through AddObserver and RemoveObserver pairs, and each observer
 * interface receives callbacks from the object it was added to. Geometry uses GlmSharp types:
 * double-precision dvec3 and dmat4 almost everywhere, but single-precision vec3 and vec2 in
 * IPolygonMesh.
 */
using System;
using System.ComponentModel;
using Eltador.Sketchup.SketchupApi.UI;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.Sketchup
{
    /// <summary>
    /// A camera: eye, view direction and up vector in double precision; Fov and AspectRatio are read
    /// for perspective cameras, OrthographicHeight for orthographic ones.
    /// </summary>
    public interface ICamera
    {
        /// <summary>
        /// AspectRatio has only a getter, unlike Fov and OrthographicHeight, so a caller cannot
        /// change it through this interface.
        /// </summary>
        double AspectRatio { get; }
        double Fov { get; set; }
        bool FovIsHeight { get; }
        bool IsPerspective { get; set; }
        bool IsTwoPoint { get; }
        double OrthographicHeight { get; set; }
        dvec3 Eye { get; }
        dvec3 Direction { get; }
        dvec3 Up { get; }
        /// <summary>
        /// Eye, Direction and Up have no setters, so Set is the only member here that moves the
        /// camera, and all three vectors are given in one call.
        /// </summary>
        void Set(dvec3 eye, dvec3 direction, dvec3 up);
    }

    /// <summary>
    /// The values are explicit, so casting a stored int from 0 to 3 yields these members. Other
    /// ints still cast without error but name no member.
    /// </summary>
    public enum MaterialType
    {
        ColorOnly = 0,
        Textured = 1,
        TexturedAndColorized = 2,
        MaterialTexture = 3,
    }

    /// <summary>
    /// Values 5 and 6 are not defined, so the later kinds start at 7. Code that casts stored
    /// integers should not assume the numbering is contiguous.
    /// </summary>
    public enum ShadowInfoChangeType
    {
        Time = 0,
        Date = 1,
        Latitude = 2,
        Longitude = 3,
        NorthAngle = 4,
        DisplayShadows = 7,
        Light = 8,
        Dark = 9,
        Other = 10,
    }

    public enum ColorizeType
    {
        Shift = 0,
        Tint = 1,
    }

    /// <summary>
    /// Each single member is a distinct power of two, so members combine with |. For example X | Z
    /// is 1 + 4 = 5, and (mask &amp; ScaleMask.Axes) != 0 tests for any single axis.
    /// </summary>
    [Flags]
    public enum ScaleMask
    {
        /// <summary>
        /// Because DisableAll is 0, HasFlag(ScaleMask.DisableAll) is true for every value, so test
        /// for it with == rather than HasFlag.
        /// </summary>
        DisableAll = 0,
        X = 1,
        Y = 2,
        Z = 4,
        XZ = 8,
        XY = 16,
        YZ = 32,
        Uniform = 64,
        /// <summary>
        /// Composite of X | Y | Z (1 + 2 + 4 = 7), so testing against it matches any
        /// single axis.
        /// </summary>
        Axes = 7,
        /// <summary>
        /// Composite of XZ | XY | YZ (8 + 16 + 32 = 56); it shares no bits with
        /// Axes, so the two can be combined or masked apart.
        /// </summary>
        Planes = 56,
        /// <summary>
        /// Every defined bit from X through Uniform (1 + 2 + 4 + 8 + 16 + 32 + 64 = 127).
        /// </summary>
        AllAxes = 127,
        /// <summary>
        /// AllAxes without Uniform (127 - 64 = 63), that is Axes | Planes.
        /// </summary>
        NonUniform = 63,
    }

    public interface IViewObserver
    {
        void OnViewChanged(IView view);
    }

    /// <summary>
    /// Default and Disabled are both 0, so they compare equal and ToString cannot tell them apart.
    /// A switch cannot list both, because they would be duplicate case labels.
    /// </summary>
    public enum RenderFlags
    {
        Default = 0,
        Wireframe = 2,
        Filled = 8,
        Disabled = 0,
        Enabled = 1,
    }

    public interface ILayersObserver
    {
        void OnCurrentLayerChanged(ILayers layers, ILayer layer);
        void OnLayerAdded(ILayers layers, ILayer layer);
        /// <summary>
        /// OnLayerRemoved, OnLayerFolderRemoved and OnRemoveAllLayers receive only the collection
        /// and not the removed item, so a handler that needs the remaining state must query it
        /// again, for example with ILayers.GetAllLayers.
        /// </summary>
        void OnLayerRemoved(ILayers layers);
        void OnLayerChanged(ILayers layers, ILayer layer);
        void OnRemoveAllLayers(ILayers layers);
        void OnLayerFolderChanged(ILayers layers, ILayerFolder folder);
        void OnLayerFolderRemoved(ILayers layers);
        void OnParentFolderChanged(ILayers layers, ILayer layer);
    }

    public interface IRenderingOptions : IEntity
    {
        bool DisplaySectionCuts { get; }
        /// <summary>
        /// Observers are added and removed by reference, so pass the same instance to
        /// RemoveObserver that was given to AddObserver.
        /// </summary>
        void AddObserver(IRenderingOptionsObserver observer);
        void RemoveObserver(IRenderingOptionsObserver observer);
    }

    /// <summary>
    /// Transformation is a double-precision matrix, like the positions elsewhere.
    /// </summary>
    public interface IImage : IDrawingElement, IEntity
    {
        dmat4 Transformation { get; }
    }

    /// <summary>
    /// CreateToolbar returns an IToolbar for grouping commands. AddContextMenuHandler takes work to
    /// run later, each time the context menu opens, rather than immediately.
    /// </summary>
    public interface IUiFactory
    {
        IToolbar CreateToolbar(string name);
        ICommand CreateCommand(string menuText);
        IMenu GetMenu(string name);
        void AddContextMenuHandler(Action<IMenu> contextFunction);
    }

    public interface IMaterialsObserver
    {
        void OnMaterialAdd(IMaterial material);
        void OnMaterialRemove(IMaterial material);
        void OnMaterialChange(IMaterial material);
        void OnMaterialUndoRedo(IMaterial material);
        void OnMaterialSetCurrent(IMaterial material);
    }

    public interface IFace : IDrawingElement, IEntity
    {
        IMaterial BackMaterial { get; }
        /// <summary>
        /// The mesh comes back as IPolygonMesh in single precision, while Normal and other face
        /// data stay in double precision.
        /// </summary>
        IPolygonMesh Mesh(PolygonMeshFlags flags);
        IFace[] AdjacentFaces();
        dvec3 Normal { get; }
    }

    public interface IFrameChangeObserver
    {
        /// <summary>
        /// percentDone is a double passed together with the page being shown.
        /// </summary>
        void OnFrameChange(IPage page, double percentDone);
    }

    public interface ILayers : IEntity
    {
        void AddObserver(ILayersObserver observer);
        void RemoveObserver(ILayersObserver observer);
        ILayer[] GetAllLayers();
    }

    public interface IShadowInfoObserver
    {
        void OnShadowInfoChanged(IShadowInfo info, ShadowInfoChangeType type);
    }

    public interface ISelection
    {
        IEntity[] ToArray();
        /// <summary>
        /// Set takes a single entity, and this interface has no member for adding several entities
        /// at once or for removing an observer.
        /// </summary>
        void Set(IEntity entity);
        void AddObserver(ISelectionObserver observer);
    }

    public interface IRenderingOptionsObserver
    {
        void OnRenderingOptionsChanged(IRenderingOptions renderingOptions);
    }

}

namespace Eltador.Sketchup.SketchupApi
{
    using GlmSharp;

    public interface IPolygonMesh
    {
        /// <summary>
        /// Points and normals are float vec3, not the dvec3 used by IView and IEntities, so they
        /// must be converted before being passed to those members.
        /// </summary>
        vec3[] GetPoints();
        int[] GetPolygons();
        vec3[] GetNormals();
        /// <summary>
        /// front chooses between the face's two sides, and each side can carry its own UVs.
        /// </summary>
        vec2[] GetUvs(bool front);
    }
}

namespace Eltador.Sketchup.SketchupApi.Sketchup
{
    public interface IAppObserver
    {
        void OnActivateModel(IModel model);
        void OnNewModel(IModel model);
        void OnOpenModel(IModel model);
        void OnQuit();
    }

    public interface ICommonObserver
    {
        void OnObserverAttached();
        /// <summary>
        /// The model is identified by EntityId rather than IModel, together with a plugin name and
        /// the affected definition.
        /// </summary>
        void OnRenderInstancesUpdated(EntityId modelId, string pluginName, IComponentDefinition definition);
    }

    public interface IAttributeDictionary : IEntity
    {
        string Name { get; }
        /// <summary>
        /// Keys and values are both strings, so other data must be converted to and from text by
        /// the caller.
        /// </summary>
        string this[string key] { get; set; }
        string[] GetKeys();
        string DeleteKey(string key);
    }

    public interface IPagesObserver
    {
        void OnContentsModified(IPages pages);
        void OnElementAdded(IPages pages, IPage page);
        void OnElementRemoved(IPages pages, IPage page);
    }

    public interface IPages
    {
        IModel Parent { get; }
        IPage[] ToArray();
        void AddObserver(IPagesObserver observer);
        void RemoveObserver(IPagesObserver observer);
        /// <summary>
        /// AddPage returns the new page, and ErasePage reports success as a bool.
        /// </summary>
        IPage AddPage(string name);
        bool ErasePage(IPage page);
        IPage SelectedPage { get; set; }
    }

    public interface IInputPoint
    {
        bool NeedsDisplay { get; }
        IEdge Edge { get; }
        IFace Face { get; }
        dvec3 Position { get; }
        string ToolTip { get; }
        dmat4 Transformation { get; }
        bool IsValid { get; }
        IEntity Vertex { get; }
        void Clear();
        /// <summary>
        /// CopyFrom takes another IInputPoint, so one point can be kept while another is re-picked.
        /// Pick likewise accepts a second point as other.
        /// </summary>
        void CopyFrom(IInputPoint source);
        int Depth();
        int DegreesOfFreedom();
        void Draw(IView view);
        /// <summary>
        /// x and y are integer coordinates, the same pair taken by PickRay and
        /// PickInstance.
        /// </summary>
        bool Pick(IView view, int x, int y, IInputPoint other);
        void Initialize(dvec3 point);
    }

    public interface IMaterial : IEntity
    {
        double Alpha { get; set; }
        /// <summary>
        /// Color holds four byte channels, each from 0 to 255, while Alpha is a separate double
        /// property.
        /// </summary>
        gvec4<byte> Color { get; set; }
        MaterialType MaterialType { get; }
        ColorizeType ColorizeType { get; set; }
        double[] ColorizeDeltas { get; }
        string Name { get; }
        string DisplayName { get; }
        ITexture Texture { get; }
        bool UsesAlpha { get; }
        /// <summary>
        /// The texture is assigned from a file path, but it is read back as an ITexture object
        /// instead of a path.
        /// </summary>
        void SetTexture(string filename);
    }

    public interface IView
    {
        ICamera Camera { get; set; }
        int ViewportWidth { get; }
        int ViewportHeight { get; }
        void AddObserver(IViewObserver observer);
        void RemoveObserver(IViewObserver observer);
        void Invalidate();
        void SetToolTip(string toolTip);
        /// <summary>
        /// Only DrawPoints takes its own color. The other draw calls have no color, stipple or
        /// width parameters, so those can be given only through these Set calls made beforehand.
        /// </summary>
        void SetDrawingColor(gvec4<byte> color);
        void SetLineStipple(LineStipplePattern pattern);
        void SetLineWidth(int width);
        void DrawPoints(dvec3 point, int sizeInPixel, PointStyle style, gvec4<byte> color);
        void DrawLine(dvec3 point1, dvec3 point2);
        void DrawTriangleFan(params dvec3[] points);
        void DrawPolyline(params dvec3[] points);
        void DrawTriangles(params dvec3[] points);
        void DrawTriangles2D(params dvec2[] points);
        dvec2 ScreenCoords(dvec3 point);
        /// <summary>
        /// PickRay returns two dvec3 values as a Tuple and takes the same integer x and y as
        /// PickInstance.
        /// </summary>
        Tuple<dvec3, dvec3> PickRay(int x, int y);
        IComponentInstance PickInstance(int x, int y);
        /// <summary>
        /// Both input points are optional and default to null.
        /// </summary>
        void LockInference(IInputPoint inputPoint = null, IInputPoint inputPoint2 = null);
        void SetColorFromLine(dvec3 point1, dvec3 point2);
    }

    public interface ISelectionObserver
    {
        void OnSelectionAdded(ISelection selection, IEntity entity);
        void OnSelectionCleared(ISelection selection);
        void OnSelectionBulkChange(ISelection selection);
        void OnSelectionRemoved(ISelection selection, IEntity entity);
    }

    public interface IModelObserver
    {
        void OnActivePathChanged(IModel model);
        void OnPreSaveModel(IModel model);
        void OnPostSaveModel(IModel model);
        void OnTransactionAbort(IModel model);
        void OnTransactionCommit(IModel model);
        void OnTransactionEmpty(IModel model);
        void OnTransactionRedo(IModel model);
        void OnTransactionStart(IModel model);
        void OnTransactionUndo(IModel model);
    }

    public interface IEntity
    {
        EntityId Id { get; }
        IModel Model { get; }
        bool IsDeleted { get; }
        IAttributeDictionaries AttributeDictionaries { get; }
        /// <summary>
        /// create defaults to false, so a caller that needs a dictionary made when none exists must
        /// pass true.
        /// </summary>
        IAttributeDictionary AttributeDictionary(string name, bool create = false);
        IEntity Parent { get; }
        void AddObserver(IEntityObserver observer);
        void RemoveObserver(IEntityObserver observer);
    }

    public interface IEntities
    {
        /// <summary>
        /// Parent is typed as IEntitiesHost, which IComponentDefinition implements, so a definition
        /// can own an entity collection.
        /// </summary>
        IEntitiesHost Parent { get; }
        IEntity[] ToArray();
        void AddObserver(IEntitiesObserver observer);
        void RemoveObserver(IEntitiesObserver observer);
        void ClearAndAddFaces(dvec3[] points, int[] triangleIndices);
        void AddBoundingBoxEdges(dvec3 min, dvec3 max);
        IComponentInstance AddInstance(IComponentDefinition definition, dmat4 transformation);
        /// <summary>
        /// entities is a params array, so it can be called with several entities, an array or no
        /// arguments.
        /// </summary>
        void EraseEntities(params IEntity[] entities);
    }

    public interface ISketchup
    {
        IModel ActiveModel { get; }
        string Version { get; }
        long VersionNumber { get; }
        void AddObserver(IAppObserver observer);
        void AddObserver(ICommonObserver observer);
        /// <summary>
        /// Only this overload returns an id, and RemoveObserver takes that int. The other observer
        /// kinds added here have no matching removal on this interface.
        /// </summary>
        int AddObserver(IFrameChangeObserver observer);
        void RemoveObserver(int frameChangeObserverId);
        void SetStatusText(string statusText);
        void SetVcbText(string label, string value);
        string FormatLength(double length);
        /// <summary>
        /// Runs action every interval, not right away.
        /// </summary>
        void RegisterTimer(Action action, TimeSpan interval);
    }

    public interface IComponentInstance : IDrawingElement, IEntity
    {
        IComponentDefinition Definition { get; }
        /// <summary>
        /// Unlike IImage.Transformation, this matrix is settable, so an instance can be moved by
        /// assigning a new dmat4.
        /// </summary>
        dmat4 Transformation { get; set; }
    }

    public interface IEdge : IDrawingElement, IEntity
    {
        IFace[] AdjacentFaces();
    }

    public interface IComponentDefinition : IDrawingElement, IEntity, IEntitiesHost
    {
        string Name { get; set; }
        string Path { get; }
        IEntities Entities { get; }
        IBehavior Behavior { get; }
        IComponentInstance[] GetInstances();
        void SaveAs(string filePath);
    }

    public interface IPage : IEntity
    {
        string Name { get; set; }
        /// <summary>
        /// Each Use flag pairs with a value property, such as UseCamera with Camera or
        /// UseShadowInfo with ShadowInfo, and says whether this page stores that aspect.
        /// </summary>
        bool UseCamera { get; }
        ICamera Camera { get; }
        bool UseHiddenGeometry { get; }
        bool UseHiddenObjects { get; }
        IEntity[] HiddenEntities { get; }
        bool UseHiddenLayers { get; }
        ILayer[] HiddenLayers { get; }
        ILayerFolder[] HiddenLayerFolders { get; }
        bool UseShadowInfo { get; }
        IShadowInfo ShadowInfo { get; }
        bool UseSectionPlanes { get; }
        double TransitionTime { get; set; }
    }
}

namespace Eltador.Sketchup.SketchupApi.UI
{
    /// <summary>
    /// Commands are gathered on the toolbar; IsVisible reports whether it is shown.
    /// </summary>
    public interface IToolbar
    {
        bool IsVisible { get; }
        void AddItem(ICommand command);
        void AddSeparator();
        void Show();
        void Hide();
        void Restore();
    }

    public interface ICommand
    {
        string MenuText { get; set; }
        string StatusBarText { get; set; }
        string ToolTip { get; set; }
        string SmallIconPath { get; set; }
        string LargeIconPath { get; set; }
        /// <summary>
        /// Executed and CheckAvailability are standard .NET events, so handlers are attached with
        /// += and detached with -=.
        /// </summary>
        event EventHandler Executed;
        event EventHandler<CommandAvailabilityEventArgs> CheckAvailability;
    }

    public interface ICursorUtility
    {
        /// <summary>
        /// CreateCursor returns an int id, and that id is what SetCursor takes.
        /// </summary>
        int CreateCursor(string cursorPath);
        void SetCursor(int cursorId);
    }

    public interface IMenu
    {
        void AddItem(ICommand command);
        void AddSeparator();
        /// <summary>
        /// AddSubmenu returns an IMenu, so menus can be nested by calling AddItem or AddSubmenu on
        /// the result.
        /// </summary>
        IMenu AddSubmenu(string title);
    }
}
