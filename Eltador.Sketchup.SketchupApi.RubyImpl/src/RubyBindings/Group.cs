/*
 * Wraps a Ruby group and returns its children as wrapped objects.
 */
using System;

namespace RubyBindings
{
    internal class Group : DrawingElement, IGroup
    {
        public Group(RubyValue value) : base(value) {}

        public IChild[] GetChildren()
        {
            RubyValue[] children = (RubyValue[]) RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId) "children");
            // Every child becomes a Face wrapper, whatever its Ruby type.
            return Array.ConvertAll( children, child => (IChild) new Face( child ) );
        }
    }
}
