using System;
using System.ComponentModel;
using System.Windows.Forms;
using GlmSharp;

namespace CadModel
{
    /// <summary>
    /// Holds three vertices and exposes an axis-aligned box through MinCorner and MaxCorner.
    /// Vertices are set in single precision and the corners are read back in double precision.
    /// </summary>
    public interface ITriangle
    {
        double Area { get; }
        double Weight { get; set; }
        bool IsValid { get; }
        dvec3 MinCorner { get; }
        dvec3 MaxCorner { get; }
        void SetVertices(vec3 first, vec3 second, vec3 third);
    }

    public enum MaterialKind
    {
        Opaque = 0,
        Transparent = 1,
        Emissive = 2,
    }

    /// <summary>
    /// Values 5 and 6 are not defined, so Sphere through Custom start at 7. Code that casts stored
    /// integers should not assume the numbering is contiguous.
    /// </summary>
    public enum ShapeKind
    {
        Point = 0,
        Line = 1,
        Triangle = 2,
        Quad = 3,
        Polygon = 4,
        Sphere = 7,
        Cylinder = 8,
        Capsule = 9,
        Custom = 10,
    }

    public enum ColorizeMode
    {
        None = 0,
        Gradient = 1,
    }

    /// <summary>
    /// Single kinds use one bit each, so values combine with bitwise OR and are tested with HasFlag
    /// or a mask.
    /// </summary>
    [Flags]
    public enum SelectionFlags
    {
        Faces = 1,
        Edges = 2,
        Points = 4,
        Layers = 8,
        Pages = 16,
        Groups = 32,
        Hidden = 64,
        /// <summary>
        /// Composite of Faces | Edges | Points (1 + 2 + 4 = 7), so testing against it matches any
        /// geometry kind.
        /// </summary>
        Geometry = 7,
        /// <summary>
        /// Composite of Layers | Pages | Groups (8 + 16 + 32 = 56); it shares no bits with
        /// Geometry, so the two can be combined or masked apart.
        /// </summary>
        Containers = 56,
        /// <summary>
        /// Every defined bit from Faces through Hidden (1 + 2 + 4 + 8 + 16 + 32 + 64 = 127).
        /// </summary>
        All = 127,
        /// <summary>
        /// All without Hidden (127 - 64 = 63), that is Geometry | Containers.
        /// </summary>
        Visible = 63,
    }

    public interface IGeometryVisitor
    {
        void Visit(IGeometry geometry);
    }

    /// <summary>
    /// This enum has no Flags attribute, yet Wireframe and Filled sit on separate bits. Default and
    /// Disabled both equal 0, so Enum.ToString and parsing cannot tell them apart, and they compare
    /// equal.
    /// </summary>
    public enum RenderFlags
    {
        Default = 0,
        Wireframe = 2,
        Filled = 8,
        Disabled = 0,
        /// <summary>
        /// Enabled is 1, a bit that neither Wireframe (2) nor Filled (8) uses, so it can be OR-ed
        /// onto either mode.
        /// </summary>
        Enabled = 1,
    }

    public interface ILayerObserver
    {
        void OnLayerAdded(ILayerContainer container, ILayer layer);
        void OnLayerRemoved(ILayerContainer container, ILayer layer);
        void OnLayerMoved(ILayerContainer container, ILayer layer);
        void OnLayerChanged(ILayerContainer container, ILayer layer);
        void OnLayersCleared(ILayerContainer container);
    }

    public interface ISelectable : IEntity
    {
        bool IsSelected { get; }
        void Accept(ISelectionVisitor visitor);
        void Reject(ISelectionVisitor visitor);
    }

    /// <summary>
    /// Transform is a single-precision matrix, while positions elsewhere use dvec3, so callers
    /// convert between the two precisions.
    /// </summary>
    public interface ITransformable : IPlacedEntity, IEntity
    {
        mat4 Transform { get; }
    }

    /// <summary>
    /// OpenSession returns an IEditSession for grouping edits. The Schedule methods take work to
    /// run later rather than immediately.
    /// </summary>
    public interface IDocumentStore
    {
        IEditSession OpenSession(string name);
        IPageInfo GetPageInfo(string key);
        IPageBuilder CreateBuilder(string name);
        void ScheduleAction(Action action);
        void ScheduleWithBuilder(Action<IPageBuilder> action);
    }

    public interface IMaterialObserver
    {
        void OnMaterialAdded(IMaterial material);
        void OnMaterialRemoved(IMaterial material);
        void OnMaterialChanged(IMaterial material);
        void OnMaterialTextured(IMaterial material);
        void OnMaterialReset(IMaterial material);
    }

    /// <summary>
    /// Normal is in double precision, while the mesh returned by Mesh holds single-precision points
    /// and normals.
    /// </summary>
    public interface IFace : IPlacedEntity, IEntity
    {
        IMaterial BackMaterial { get; }
        IMeshData Mesh(VisibilityFlags flags);
        IFace[] AdjacentFaces();
        dvec3 Normal { get; }
    }

    public interface IPageScaler
    {
        void SetScale(IPage page, double scale);
    }

    public interface ILayerContainer : IEntity
    {
        void AddObserver(ILayerObserver observer);
        void RemoveObserver(ILayerObserver observer);
        ILayer[] GetAllLayers();
    }

    public interface IStyleApplier
    {
        void ApplyStyle(IShadowInfo info, ShapeKind kind);
    }

    public interface IEntitySet
    {
        IEntity[] ToArray();
        void Set(IEntity entity);
        void AddObserver(IEntitySetObserver observer);
    }

    public interface ISelectionVisitor
    {
        void Visit(ISelectable selectable);
    }

    /// <summary>
    /// GetPolygons returns indices into the array from GetPoints. GetUvs picks the front or back
    /// side coordinates with its flag.
    /// </summary>
    public interface IMeshData
    {
        vec3[] GetPoints();
        int[] GetPolygons();
        vec3[] GetNormals();
        /// <summary>
        /// front selects the front-side UVs; false selects the back side.
        /// </summary>
        vec2[] GetUvs(bool front);
    }

    public interface IModelSink
    {
        void Attach(IDocument document);
        void Update(IDocument document);
        void Detach(IDocument document);
        void Flush();
    }

    public interface IPartLoader
    {
        void Load();
        void Register(EntityKey key, string name, IPartDefinition definition);
    }

    /// <summary>
    /// The indexer gets and sets string values by key; DeleteKey removes a key.
    /// </summary>
    public interface IAttributeMap : IEntity
    {
        string this[string key] { get; set; }
        string[] GetKeys();
        void DeleteKey(string key);
    }

    public interface IPageCollectionObserver
    {
        void OnCollectionChanged(IPageCollection collection);
        void OnPageAdded(IPageCollection collection, IPage page);
        void OnPageRemoved(IPageCollection collection, IPage page);
    }

    public interface IPageCollection
    {
        IPage[] ToArray();
        void AddObserver(IPageCollectionObserver observer);
        void RemoveObserver(IPageCollectionObserver observer);
        IPage AddPage(string name);
    }

    public interface ISceneNode
    {
        bool IsVisible { get; }
        IFaceGroup FaceGroup { get; }
        IFace PrimaryFace { get; }
        dvec3 Position { get; }
        string Label { get; }
        mat4 Transform { get; }
        bool IsLocked { get; }
        IEntity Owner { get; }
        void Invalidate();
        void AddChild(ISceneNode child);
        int GetDepth();
        int GetChildCount();
        void Draw(IGeometry geometry);
        /// <summary>
        /// x and y are integer coordinates, the same pair taken by GetEdgeEndpoints and
        /// FindInstance.
        /// </summary>
        bool Intersect(IGeometry geometry, int x, int y, ISceneNode node);
        void Translate(dvec3 offset);
    }

    public interface IPageInfo
    {
        string Title { get; set; }
        string Subtitle { get; set; }
        string Caption { get; set; }
        string Author { get; set; }
        string Notes { get; set; }
        event EventHandler Changed;
        event EventHandler<CheckStateEventArgs> ContentChanged;
    }

    public interface IMaterial : IEntity
    {
        double Alpha { get; set; }
        IColor Color { get; set; }
        MaterialKind MaterialType { get; }
        ColorizeMode ColorizeType { get; set; }
        double[] ColorizeDeltas { get; }
        string Name { get; }
        string DisplayName { get; }
        IImageEntity Texture { get; }
        bool UsesAlpha { get; }
        void SetTexture(string filename);
    }

    public interface IGeometry
    {
        ITriangle Bounds { get; }
        int VertexCount { get; }
        int FaceCount { get; }
        void Accept(IGeometryVisitor visitor);
        void Normalize();
        void LoadFrom(string path);
        void SetColor(IColor color);
        void ApplyDecoration(ItemKind kind);
        void SetLayer(int layer);
        void AddPoint(dvec3 position, int size, ViewMode mode, IColor color);
        void AddEdge(dvec3 start, dvec3 end);
        void AddPolygon(params dvec3[] points);
        void AddPolyline(params dvec3[] points);
        void AddTriangles(params dvec3[] points);
        void SetUvs(params dvec2[] points);
        dvec2 ProjectToUv(dvec3 position);
        Tuple<dvec3, dvec3> GetEdgeEndpoints(int x, int y);
        IPartInstance FindInstance(int x, int y);
        /// <summary>
        /// Both nodes are optional and default to null.
        /// </summary>
        void Connect(ISceneNode first = null, ISceneNode second = null);
        void AddSegment(dvec3 start, dvec3 end);
    }

    public interface IEntitySetObserver
    {
        void OnEntityAdded(IEntitySet set, IEntity entity);
        void OnSetCleared(IEntitySet set);
        void OnSetReset(IEntitySet set);
        void OnEntityRemoved(IEntitySet set, IEntity entity);
    }

    public interface IKeyedCounter
    {
        int IndexOf(string key);
        void SetCapacity(int capacity);
    }

    public interface IPageBuilder
    {
        void ApplyPageInfo(IPageInfo info);
        void Finish();
        IPageBuilder WithName(string name);
    }

    public interface IModelHandler
    {
        void Create(IDocument document);
        void Rename(IDocument document);
        void Duplicate(IDocument document);
        void Move(IDocument document);
        void Rotate(IDocument document);
        void Scale(IDocument document);
        void Hide(IDocument document);
        void Show(IDocument document);
        void Delete(IDocument document);
    }

    public interface IEntity
    {
        EntityKey Id { get; }
        IDocument Model { get; }
        bool IsDeleted { get; }
        /// <summary>
        /// With create left false, a dictionary that does not yet exist is not made by this call.
        /// </summary>
        IAttributeMap AttributeDictionary(string name, bool create = false);
        IEntity Parent { get; }
    }

    public interface IFaceMesh
    {
        IPartDefinition ParentDefinition { get; }
        IEntity[] ToArray();
        void AddObserver(IEntityEditor observer);
        void RemoveObserver(IEntityEditor observer);
        /// <summary>
        /// As the name says, this clears the existing entities first. triangleIndices refers into
        /// points.
        /// </summary>
        void ClearAndAddFaces(vec3[] points, int[] triangleIndices);
        void AddBoundingBoxEdges(dvec3 min, dvec3 max);
    }

    public interface IModelRoot
    {
        IDocument Root { get; }
        string Slug { get; }
        void Accept(IModelSink visitor);
        void Accept(IPartLoader visitor);
        void Accept(IPageScaler visitor);
        void Refresh();
        void Rename(string name);
        void Replace(string oldValue, string newValue);
        string FormatValue(double value);
        /// <summary>
        /// Runs action once delay has passed, not right away.
        /// </summary>
        void ScheduleAfter(Action action, TimeSpan delay);
    }

    public interface IPartInstance : IPlacedEntity, IEntity
    {
        IPartDefinition Definition { get; }
        mat4 Transformation { get; set; }
    }

    public interface IFaceGroup : IPlacedEntity, IEntity
    {
        IFace[] GetFaces();
    }

    public interface IPartDefinition : IPlacedEntity, IEntity
    {
        string Name { get; set; }
        string Path { get; }
        IFaceMesh Mesh { get; }
        IBillboardEntity Behavior { get; }
        IPartInstance[] GetInstances();
        void SaveAs(string filePath);
    }

    /// <summary>
    /// Changes are gathered until Commit or Discard; IsDirty reports whether any are pending.
    /// </summary>
    public interface IEditSession
    {
        bool IsDirty { get; }
        void ApplyPageInfo(IPageInfo info);
        void Commit();
        void Undo();
        void Redo();
        void Discard();
    }

    public interface IPage : IEntity
    {
        string Title { get; }
        ITriangle Outline { get; }
        bool IsHidden { get; }
        IEntity[] Children { get; }
        bool IsCollapsed { get; }
        ILayer[] Layers { get; }
        bool IsPrinted { get; }
        IShadowInfo Style { get; }
    }
}
