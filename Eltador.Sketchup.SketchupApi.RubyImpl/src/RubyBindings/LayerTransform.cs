/*
 * LayerTransform exposes the transform of a Ruby drawing element. The matrix is read fresh on each
 * access using a method id resolved once, then converted by Mat4Converter.
 */
using Eltador.Common.Utilities;
using GlmSharp;
using Ruby;

namespace RubyBindings {
    internal class LayerTransform : DrawingElement, ILayerItem, IDrawable, IDeletable {

        public LayerTransform(RubyValue value) : base(value) {
        }
        private static readonly RubyId TransformId = (RubyId)
        StringTable.GetString(1379);
        public mat4 Transform =>
        Mat4Converter.FromRubyMatrix(RubyApi.CallMethod(
        RubyApi.Interpreter, base.Value, TransformId));
    }
}
