/*
 * Wraps a Ruby component instance, giving access to its definition and a read-write transformation
 * converted to and from a GlmSharp mat4.
 */
using System.Diagnostics.CodeAnalysis;
using GlmSharp;

namespace RubyBindings
{
    internal class ComponentInstance2 : DrawingElement, IComponentInstance
    {
        public ComponentInstance2(RubyValue value) : base(value) {}

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId definition = (RubyId) "definition";
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId transformation = (RubyId) "transformation";

        public IComponentDefinition Definition => new ComponentDefinition(RubyApi.CallMethod(RubyApi.Interpreter, Value, definition));

        public mat4 Transformation
        {
            // Reads go through Mat4Converter in one direction and writes in the other, so both
            // depend on that converter agreeing on matrix layout.
            get => Mat4Converter.FromRubyMatrix( RubyApi.CallMethod( RubyApi.Interpreter, Value, transformation ) );
            // The transformation= symbol is built on each assignment, not cached like the getter's
            // symbol.
            set => RubyApi.CallMethod( RubyApi.Interpreter, Value, (RubyId) "transformation=", Mat4Converter.ToRubyMatrix( value ) );
        }
    }
}
