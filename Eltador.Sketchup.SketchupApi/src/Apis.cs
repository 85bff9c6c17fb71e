using System;
using System.IO;
using System.Runtime;
using System.IO.Compression;
using Eltador.Sketchup.SketchupApi.UI;
using GlmSharp;
using System.Runtime.Versioning;
using System.Collections.Generic;

namespace Eltador.Sketchup.SketchupApi.Sketchup {
    /// <summary>
    /// Represents the id of an entity. An id will be valid only for the time that the entity itself
    /// is valid and should not be persisted or relied upon in storing data.
    /// </summary>
    public struct EntityId : System.IEquatable<EntityId> {
        
        /// <summary>
        /// The number stays fixed for the struct's lifetime because it is readonly and is set only
        /// in the constructor.
        /// </summary>
        private readonly int value;
        
        public EntityId(int value) {
            this.value = value;
        }
        
        public bool Equals(EntityId other) {
            // Identity is the wrapped integer alone, so two keys built from the same number are
            // equal even if the entities behind them differ at different times.
            return (this.Value == other.Value);
        }
        
        /// <summary>
        /// Only a boxed EntityId can be equal; null and any other type, including a boxed int with
        /// the same number, return false.
        /// </summary>
        public override bool Equals(object obj) {
            if ((obj == null)) {
                return false;
            }
            EntityId casted;
            if ((obj is EntityId)) {
                casted = ((EntityId)(obj));
                return Equals(casted);
            }
            return false;
        }
        
        /// <summary>
        /// Equal keys always return the same hash because the hash is the wrapped integer itself,
        /// so keys work as dictionary and set keys. default(EntityId) hashes to 0 and equals any
        /// key built from 0.
        /// </summary>
        public override int GetHashCode() {
            return Value;
        }
        
        /// <summary>
        /// These are ordinary static methods, not operator overloads, so == and != do not compile
        /// on EntityId. Compare keys with Equals or with these methods.
        /// </summary>
        public static bool OpEquality(EntityId left, EntityId right) {
            return left.Equals(right);
        }
        
        public static bool OpInequality(EntityId left, EntityId right) {
            return !(left.Equals(right));
        }
        
        public int Value {
            get {
                return this.value;
            }
        }
        
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString() {
            // The display text comes from a resource format string that receives the key's integer
            // as its only argument.
            return string.Format(StringResources.GetString(+1), (this.Value));
        }
    }

}

namespace Eltador.Sketchup.SketchupApi.UI {
    /// <summary>
    /// EventArgs for events using a boolean value.
    /// </summary>
    public class CommandAvailabilityEventArgs : EventArgs {
        
        /// <summary>
        /// This field and isEnabled are independent, so a consumer can be asked to check a tool
        /// without enabling it, or the reverse.
        /// </summary>
        private bool isChecked;
        
        private bool isEnabled;

        /// <summary>
        /// Both flags start as false until a handler or the raiser sets them.
        /// </summary>
        public CommandAvailabilityEventArgs() : base() {
        }

        /// <summary>
        /// The boolean value for the event.
        /// </summary>
        public bool IsChecked {
            get {
                return this.isChecked;
            }
            set {
                this.isChecked = value;
            }
        }
        
        /// <summary>
        /// Whether the tool is to be enabled.
        /// </summary>
        public bool IsEnabled {
            get {
                return this.isEnabled;
            }
            set {
                this.isEnabled = value;
            }
        }
    }

}

namespace Eltador.Sketchup.SketchupApi.Sketchup {
    /// <summary>
    /// Solid is 0, so a default or unset value reads as Solid.
    /// </summary>
    public enum LineStipplePattern {

        Solid = 0,

        Dot = 1,

        Tiny = 2,

        Dash = 3,

        DashDotDash = 4,

        Dotted = 5,

        Short = 6,

        ShortRampingDashes = 7,

        SketchUpDotsPattern = 8,
    }

    /// <summary>
    /// API for accessing a SketchUp face.
    /// </summary>
    public interface IDrawingElement : IEntity {
        /// <summary>
        /// Returns whether the face is visible.
        /// </summary>
        bool IsVisible {
            get;
        }
        
        /// <summary>
        /// Returns whether is face is at the toplevel.
        /// </summary>
        bool IsTopLevel {
            get;
        }
        
        /// <summary>
        /// Returns the layer.
        /// </summary>
        ILayer Layer {
            // This is the layer the entity is placed on. Visibility may also depend on that
            // layer's IsVisible, so a renderer checks both.
            get;
        }
        
        /// <summary>
        /// Returns the material in use for this face.
        /// </summary>
        IMaterial Material {
            get;
        }
        
        /// <summary>
        /// Returns bounds face in meters.
        /// </summary>
        System.Tuple<GlmSharp.dvec3, GlmSharp.dvec3> Bounds {
            // The bounds are given in meters as a pair of corner points.
            get;
        }
        
        /// <summary>
        /// Host class of face
        /// </summary>
        IEntities Host {
            get;
        }
    }

    /// <summary>
    /// API to a definition.
    /// </summary>
    public interface IBehavior : IEntity {
        /// <summary>
        /// Returns and sets whether the contents should always face the camera.
        /// </summary>
        bool AlwaysFaceCamera {
            get;
            set;
        }
        
        
        /// <summary>
        /// Returns whether the shadows cast by the 3d contents will always face the sun.
        /// </summary>
        /// <returns>
        /// <c>true</c>, if shadows face sun was cayed, <c>false</c> otherwise.
        /// </returns>
        bool ShadowsFaceSun {
            get;
        }
        
        /// <summary>
        /// Returns and sets the current scale mask for the component. If the mask is set to 1 then the
        /// component will retain its size along the corresponding global axis. 
        /// </summary>
        ScaleMask NoScaleMask {
            get;
            set;
        }
    }
    
    public interface IToolsObserver {

		/// <summary>
		/// The tool id and name come from the host; observers receive them through the
		/// IToolsObserver pair on IModel.
		/// </summary>
		void OnActiveToolChanged(int toolId, string toolName);
    }

    /// <summary>
    /// Values start at 1, so default(PointStyle) is 0 and matches no named member. A field left at
    /// its default needs a check before it is used.
    /// </summary>
    public enum PointStyle {

        OpenSquare = 1,
        
        FilledSquare = 2,
        
        Cross = 3,
        
        XCross = 4,
        
        Star = 5,
        
        OpenTriangle = 6,
        
        FilledTriangle = 7,
    }

    /// <summary>
    /// API for having access to a SketchUp object instance.
    /// </summary>
    public interface IModel : IEntitiesHost, System.IDisposable {
        
        /// <summary>
        /// Access a dictionary of attributes on the model.
        /// </summary>
        /// <param name="name">The dictionary name.</param>
        /// <param name="create">If true and the requested dictionary doesn't exist, create it.</param>
        /// <returns>
        /// The dictionary; or null if a new dictionary would have been required but |create| was false.
        /// </returns>
        IAttributeDictionary AttributeDictionary(string name, bool create = false);

        /// <summary>
        /// Access the attribute dictionaries of the model, or null if it has none.
        /// </summary>
        IAttributeDictionaries AttributeDictionaries {
            get;
        }
        
        /// <summary>
        /// Returns model bounds in meters.
        /// </summary>
        System.Tuple<GlmSharp.dvec3, GlmSharp.dvec3> Bounds {
            get;
        }
        
        /// <summary>
        /// Returns the model's entities
        /// </summary>
        IEntities Entities {
            get;
        }
        
        /// <summary>
        /// Returns the model's layers.
        /// </summary>
        ILayers Layers {
            get;
        }
        
        /// <summary>
        /// Returns the model's pages.
        /// </summary>
        IPages Pages {
            get;
        }
        
        /// <summary>
        /// Returns the current edit transformation.
        /// </summary>
        GlmSharp.dmat4 EditTransform {
            get;
        }

        /// <summary>
        /// Gets the model's current selection.
        /// </summary>
        ISelection Selection {
            get;
        }

        /// <summary>
        /// Gets the entity hit by a 3d ray.
        /// </summary>
        /// <returns>The result or null if the ray didn't hit anything.</returns>
        /// <param name="point">The ray origin in meters.</param>
        /// <param name="direction">The ray direction.</param>
        System.Nullable<GlmSharp.dvec3> RayTest(GlmSharp.dvec3 point, GlmSharp.dvec3 direction);

        /// <summary>
        /// Gets the API of the active view.
        /// </summary>
        IView ActiveView {
            get;
        }

        /// <summary>
        /// Returns the model title or an empty string if the model has not yet been saved to disk.
        /// </summary>
        string Title {
            // An empty string, not null, means the model was never saved. Path below uses null for
            // the same case, so test each property by its own rule.
            get;
        }

        /// <summary>
        /// Returns the openend model file or null if the model has not yet been saved to disk.
        /// </summary>
        string Path {
            get;
        }
        
        /// <summary>
        /// Returns the model's materials
        /// </summary>
        IMaterials Materials {
            get;
        }
        
        /// <summary>
        /// Returns the shadow info.
        /// </summary>
        IShadowInfo ShadowInfo {
            get;
        }
        
        /// <summary>
        /// Returns the rendering options.
        /// </summary>
        IRenderingOptions RenderingOptions {
            get;
        }

        /// <summary>
        /// Returns the options manager.
        /// </summary>
        IOptionsManager Options {
            get;
        }

        /// <summary>
        /// Returns whether the model is georeferenced.
        /// </summary>
        bool IsGeoreferenced {
            get;
        }

        /// <summary>
        /// Returns whether the model is still valid.
        /// </summary>
        bool IsValid {
            get;
        }
        
        /// <summary>
        /// Adds an observer.
        /// </summary>
        /// <param name="observer">The observer instance.</param>
        void AddObserver(IModelObserver observer);
        
        /// <summary>
        /// Removes an observer.
        /// </summary>
        /// <param name="observer">The observer instance to be removed.</param>
        void RemoveObserver(IModelObserver observer);

        /// <summary>
        /// Adds an observer.
        /// </summary>
        /// <param name="observer">Observer instance</param>
        void AddObserver(IDefinitionsObserver observer);

        /// <summary>
        /// Removes an observer.
        /// </summary>
        /// <param name="observer">Observer instance to be removed.</param>
        void RemoveObserver(IDefinitionsObserver observer);

        /// <summary>
        /// Adds an observer.
        /// </summary>
        /// <param name="observer">Observer instance</param>
        void AddObserver(IToolsObserver observer);

        /// <summary>
        /// Removes an observer.
        /// </summary>
        /// <param name="observer">Observer instance to be removed.</param>
        void RemoveObserver(IToolsObserver observer);
        
        /// <summary>
        /// Selects a new tool.
        /// </summary>
        /// <param name="tool">The new tool instance.</param>
        void SelectTool(ITool tool);
        
        /// <summary>
        /// Pushes a tool.
        /// </summary>
        /// <param name="tool">The tool to be pushed.</param>
        /// <returns>False when an operation was already issued and the tool could not be pushed. Otherwise true.</returns>
        bool PushTool(ITool tool);
        
        /// <summary>
        /// Pops the current tool.
        /// </summary>
        void PopTool();

        /// <summary>
        /// Returns the id of the active tool, or -1 if there is none.
        /// </summary>
        int GetActiveToolId();
        
        /// <summary>
        /// Returns the definitions in the model.
        /// </summary>
        IComponentDefinition[] Definitions();
        
        /// <summary>
        /// Gets the definition of a given instance.
        /// </summary>
        /// <returns>The definition.</returns>
        /// <param name="entity">The entity or null if it is not an instance.</param>
		IComponentDefinition GetDefinitionOfEntity(IEntity entity);

		/// <summary>
		/// Gets the active path of the definition in edit or null if none of the component in the model's root
		/// are in edit.
		/// </summary>
		/// <returns>The active path.</returns>
		IEntity[] ActivePath { get; }
        
        /// <summary>
        /// Returns the current active section plane. The plane equation is given by: x * a + y * b + z * c + d = 0.
        /// </summary>
        /// <returns>The vector storing the parameters a, b, c, d of the active section plane. Returns null if the method fails.</returns>
		System.Nullable<GlmSharp.dvec4> ActiveSectionPlane();

		/// <summary>
		/// Returns the instance information for all loaded definitions in glm::mat4 array format
		/// </summary>
		/// <returns>A dictionary of the instance and the instance used for rendering with the definition as the key</returns>
		System.Collections.Generic.Dictionary<IComponentDefinition, GlmSharp.dmat4[]> GetSkatteredInstances();
		/// <summary>
		/// Gets the instance information of the definition in glm::mat array format, or null if there are not any
		/// for the provided definition.
		/// </summary>
		/// <returns>The instance information for the corresponding definition</returns>
		/// <param name="definition">Definition.</param>
        GlmSharp.dmat4[] GetSkatteredInstances(IComponentDefinition definition);
        
        /// <summary>
        /// Creates a definition.
        /// </summary>
        /// <returns>The definition.</returns>
        /// <param name="name">Definition name.</param>
        IComponentDefinition CreateDefinition(string name);
        
        /// <summary>
        /// Creates an instance of a definition.
        /// </summary>
        /// <returns>The instance.</returns>
        /// <param name="definition">The definition instance to be used.</param>
        /// <param name="transformation">The transformation of the new instance.</param>
		IComponentInstance CreateInstance(IComponentDefinition definition, GlmSharp.dmat4 transformation);

        /// <summary>
        /// Implements the click-place component create behaviour.
        /// </summary>
        /// <param name="definition">The definition to use.</param>
        /// <param name="repeat">True to repeat place behaviour.</param>
        void PlaceComponent(IComponentDefinition definition, bool repeat);
        
        /// <summary>
        /// Starts an operation.
        /// </summary>
        /// <param name="name">Name of operation.</param>
        /// <param name="transparent">True if transparent operation.</param>
        /// <returns>True if successful.</returns>
        bool StartOperation(string name, bool transparent);
        
        /// <summary>
        /// Aborts the current operation.
        /// </summary>
        /// <returns>True if successful.</returns>
        bool AbortOperation();
        
        /// <summary>
        /// Commits the current operation.
        /// </summary>
        /// <returns>True if successful.</returns>
        bool CommitOperation();
        
        /// <summary>
        ///  Closes the content of a given component instance. 
        /// </summary>
        bool CloseActive();

        /// <summary>
        /// Finds the entities with the given ids, in the same order.
        /// </summary>
        IEntity[] FindEntityById(params EntityId[] entityIds);
    }
    
    /// <summary>
    /// Defines the behaviour of what should be rendered.
    /// </summary>
    [Flags]
    public enum PolygonMeshFlags {
        
        /// <summary>
        /// TriangleIndices is 0, so a HasFlag(TriangleIndices) test is always true. Test individual bits instead.
        /// </summary>
        TriangleIndices = 0,
        
        FrontUvs = 1,
        
        BackUvs = 2,

        PointsAndNormals = 4,
        
        /// <summary>
        /// All is the union of every other flag: FrontUvs (1) | BackUvs (2) | PointsAndNormals (4) = 7. A new
        /// flag must be a fresh power of two, and All must be raised to match.
        /// </summary>
        All = 7,
    }

    /// <summary>
    /// API to access a layer.
    /// </summary>
    public interface ILayer : IEntity {
        /// <summary>
        /// Returns true if the layer is visible.
        /// </summary>
        bool IsVisible {
            get;
        }

        /// <summary>
        /// Return true if the layer is the zero layer.
        /// </summary>
        bool IsLayerZero {
            get;
        }
        
        /// <summary>
        /// Returns layer's name.
        /// </summary>
        string Name {
            get;
        }

        /// <summary>
        /// Returns the folder the layer is in, or null.
        /// </summary>
        ILayerFolder Folder {
            get;
        }
    }

    /// <summary>
    /// Observer interface for model observations.
    /// </summary>
    public interface IEntitiesObserver {
        /// <param name="model">The model.</param>
        /// <param name="entity">The entity.</param>
        void OnElementAdded(IEntities model, IEntity entity);
        
        /// <param name="model">The model.</param>
        /// <param name="entity">The entity.</param>
        void OnElementModified(IEntities model, IEntity entity);
        
        /// <summary>
        /// This supplies the model and the entity's key without the entity itself. Because keys are
        /// valid only while their entity exists, the key should not be kept beyond that.
        /// </summary>
        void OnElementRemoved(IEntities model, EntityId key);
        
        /// <param name="model">The model.</param>
        void OnEraseEntities(IEntities model);
    }

    /// <summary>
    /// API to handle a SketchUp RGB color.
    /// </summary>
    public interface IColor {

        /// <summary>
        /// Returns the alpha value of the color.
        /// </summary>
        byte Alpha {
            get;
        }

        /// <summary>
        /// Returns the red value of the color.
        /// </summary>
        byte Red {
            get;
        }

        /// <summary>
        /// Returns the green value of the color.
        /// </summary>
        byte Green {
            get;
        }

        /// <summary>
        /// Returns the blue value of the color.
        /// </summary>
        byte Blue {
            get;
        }
    }

    /// <summary>
    /// Represents the API to a component instance.
    /// </summary>
    public interface IGroup : IDrawingElement, IEntity {
        /// <summary>
        /// Return the definition of this instance.
        /// </summary>
        IComponentDefinition Definition {
            get;
        }
        
        /// <summary>
        /// Returns the contained entities of this instance.
        /// </summary>
        IEntities Entities {
            get;
        }
        
        /// <summary>
        /// Returns the transformation of this instance.
        /// </summary>
        GlmSharp.dmat4 Transformation {
            get;
        }
    }
    
    /// <summary>
    /// API for the materials of a SketchUp model.
    /// </summary>
    public interface IMaterials {

        /// <summary>
        /// Returns all of the materials of the model.
        /// </summary>
        /// <returns>The materials</returns>
        IMaterial[] GetAllMaterials();

        /// <summary>
        /// Adds a material.
        /// </summary>
        /// <param name="name">The material name.</param>
        IMaterial Add(string name);

        /// <summary>
        /// Adds an observer.
        /// </summary>
        /// <param name="observer">The observer instance.</param>
        void AddObserver(IMaterialsObserver observer);
        
        /// <summary>
        /// Removes an observer.
        /// </summary>
        /// <param name="observer">The observer instance to be removed.</param>
        void RemoveObserver(IMaterialsObserver observer);
        
        /// <summary>
        /// Returns the material currently in use.
        /// </summary>
        IMaterial Current {
            get;
            set;
        }
    }

    /// <summary>
    /// Escape is 0, so an unset reason reads as Escape.
    /// </summary>
    public enum CancelReason {

        Escape = 0,
        
        Reactivate = 1,
        
        Undo = 2,
    }

    /// <summary>
    /// API for a SketchUp tool.
    /// </summary>
    public interface ITool {
        void Activate();
		
        void Resume(IView view);
		
        /// <summary>
        /// The tool reports its drawing extents as a pair of double-precision vectors, like the
        /// model bounds; null leaves them empty.
        /// </summary>
        System.Tuple<GlmSharp.dvec3, GlmSharp.dvec3> GetExtents();
		
        void Suspend(IView view);
		
        void OnCancel(CancelReason reason, IView view);
		
        /// <summary>
        /// The repeat argument is the key repeat count, and flags carries the host's key state
        /// bits.
        /// </summary>
        void OnKeyDown(Keys key, int repeat, int flags, IView view);
		
        void OnKeyUp(Keys key, int repeat, int flags, IView view);
		
        /// <summary>
        /// The x and y values are view pixel coordinates, and flags carries the mouse button and
        /// modifier state supplied by the host.
        /// </summary>
        void OnLeftButtonDown(int flags, int x, int y, IView view);
        void OnLeftButtonUp(int flags, int x, int y, IView view);
        void OnMouseMove(int flags, int x, int y, IView view);

        void Deactivate(IView view);

        void Draw(IView view);
    }
    
    /// <summary>
    /// API to handle a SketchUp texture
    /// </summary>
    public interface ITexture : IEntity {

        /// <summary>
        /// Returns the height of the texture.
        /// </summary>
        double Height {
            get;
        }
        
        /// <summary>
        /// Returns the width of the texture.
        /// </summary>
        double Width {
            get;
        }
        
        /// <summary>
        /// Sets the dimensions of the texture.
        /// </summary>
        /// <param name="width">The width of the texture.</param>
        /// <param name="height">The height of the texture.</param>
        void SetSize(double width, double height);

        /// <summary>
        /// Returns the height of the image in pixels.
        /// </summary>
        int ImageHeight {
            get;
        }

        /// <summary>
        /// Returns the width of the image in pixels.
        /// </summary>
        int ImageWidth {
            get;
        }
        
        /// <summary>
        /// Returns the full path to the source file. 
        /// </summary>
        string FileName {
            get;
        }
        
        /// <summary>
        /// Computes the average color of the image.
        /// </summary>
        /// <returns>The average color.</returns>
        GlmSharp.gvec4<byte> AverageColor {
            get;
        }
        
        /// <summary>
        /// Reloads the texture image if needed.
        /// </summary>
        /// <param name="file">The new or old texture file path.</param>
        /// <param name="synchronous">If set to <c>true</c> the texture will be reloaded synchronously.</param>
        void Write(string filename, bool colorize = false);

        /// <summary>
        /// Returns the image of the texture, or null.
        /// </summary>
        IImageRep ImageRep(bool colorize = false);
    }

    /// <summary>
    /// API to handle the shadow info of a SketchUp model.
    /// </summary>
    public interface IShadowInfo : IEntity {
        
        /// <summary>
        /// Returns the Global Latitude of the shadow.
        /// </summary>
        /// <returns>The global latitude, specified in degrees and fractional degrees</returns>
        double Latitude {
            get;
        }
        
        /// <summary>
        /// Returns the global longitude of the shadow.
        /// </summary>
        /// <returns>The global longitude, specified in degrees and franctional degrees</returns>
        double Longitude {
            get;
        }
        
        /// <summary>
        /// Returns the North correction.
        /// </summary>
        /// <returns>The north correction, specified in degrees and fractional degrees.</returns>
        double NorthAngle {
            get;
        }

        /// <summary>
        /// Returns the direction of the sun.
        /// </summary>
        GlmSharp.dvec3 SunDirection {
            get;
        }
        
        /// <summary>
        /// Returns the current display time for the shadows.
        /// </summary>
        /// <returns>The date and time of the current display.</returns>
        System.DateTime ShadowTime {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the light. The value of this field varies on the SketchUp version. In versions SU6-SU8, this will access the "Light" field and
        /// in versions SU2015+, this will access the "Brightness" field. The values do the exact same thing, which is to change the overall brightness,
        /// so treating them as the same field is the best way to get the same results across versions.
        /// </summary>
        /// <value>
        /// The light, in values 0.0-1.0.
        /// </value>
        double TimeZoneOffset {
            get;
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IShadowInfo"/> displays shadows.
        /// </summary>
        /// <value>
        /// <c>true</c> if shadows are displayed; otherwise, <c>false</c>.
        /// </value>
        bool DisplayShadows {
            get;
            set;
        }

        /// <summary>
        /// Adds an observer.
        /// </summary>
        /// <param name="observer">The observer instance.</param>
        void AddObserver(IShadowInfoObserver observer);
        
        /// <summary>
        /// Removes an observer.
        /// </summary>
        /// <param name="observer">The observer instance.</param>
        void RemoveObserver(IShadowInfoObserver observer);
    }
    
    /// <summary>
    /// Observer interface for overall model observations.
    /// </summary>
    public interface IDefinitionsObserver {

        /// <summary>
        /// Invoked when the active component edit content is changed.
        /// </summary>
        /// <param name="definition">The definition.</param>
        void OnComponentAdded(IComponentDefinition definition);

        /// <summary>
        /// Invoked when the active component edit content is changed.
        /// </summary>
        void OnComponentRemoved();
    }

    /// <summary>
    /// API to get hold of the materials.
    /// </summary>
    public interface ISketchupFactory {
        IInputPoint CreateInputPoint();

        ICamera CreateCamera();
    }
}
