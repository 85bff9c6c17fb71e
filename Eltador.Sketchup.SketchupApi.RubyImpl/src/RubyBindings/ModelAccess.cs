/*
 * Wraps Ruby objects behind C# types. ModelAccess reads one constant from
 * ObserverHub.SketchupModule once, in its static constructor, and GetSelection wraps the result of
 * a method called on it as a Layer. ComponentInstance wraps a Ruby instance and exposes its
 * definition, entities and transformation.
 */
using GlmSharp;

namespace RubyBindings
{
    public class ModelAccess : RubyBaseObject
    {
        private static readonly RubyValue collection;
        static ModelAccess()
        {
            collection = RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)StringTable.GetString(3128));
        }
        public ModelAccess() { }
        public ILayer GetSelection()
        {
            return new Layer(RubyApi.CallMethod(RubyApi.Interpreter, collection, (RubyId)StringTable.GetString(245)));
        }
    }
        internal class ComponentInstance : DrawingElement, IComponentInstance, IDrawable, IDeletable
    {
        public ComponentInstance(RubyValue value) : base(value) { }
        /// <summary>
        /// Method ids are converted once per type; each property still calls Ruby on every read and
        /// returns a new wrapper.
        /// </summary>
        private static readonly RubyId definitionId = (RubyId)StringTable.GetString(1358);
        private static readonly RubyId entitiesId = (RubyId)StringTable.GetString(1284);
        private static readonly RubyId transformationId = (RubyId)StringTable.GetString(1379);

        public FaceDefinition Definition { get { return new ComponentDefinition(RubyApi.CallMethod(RubyApi.Interpreter, Value, definitionId)); } }
        public IFaceCollection Entities { get { return new FaceCollection(RubyApi.CallMethod(RubyApi.Interpreter, Value, entitiesId)); } }
        public mat4 Transformation { get { return Mat4Converter.FromRubyMatrix(RubyApi.CallMethod(RubyApi.Interpreter, Value, transformationId)); } }
    }
}
