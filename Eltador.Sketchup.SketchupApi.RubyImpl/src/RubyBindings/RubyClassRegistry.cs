/*
 * Creates a Ruby class under one top-level constant, subclassing a same-named class fetched from a
 * second top-level constant, and binds an allocator and one two-argument method to it. The static
 * constructor sets RubyClass before Wrap or Accept first runs. Accept turns the Ruby receiver back
 * into a NativeObject and hands the argument, wrapped as a RubyVectorObject, to that object's
 * Accept.
 */
using Eltador.RubyApi;
using Eltador.Sketchup.SketchupApi;

namespace RubyBindings
{
    internal static class RubyClassRegistry
    {
        private static readonly RubyValue RubyClass;

        static RubyClassRegistry()
        {
            var parentModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
            var settingsModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
            // String 6486 is both the base class looked up in the second module and the name of
            // the new class, so the two classes share a name under different modules.
            var baseClass = RubyApi.Interpreter.rb_const_get(settingsModule, (RubyId)StringTable.GetString(6486));
            RubyClass = RubyApi.Interpreter.rb_define_class_under(parentModule, StringTable.GetString(6486), baseClass);
            RubyApi.CreateNativeFunc(RubyApi.Interpreter, RubyClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<NativeObject>.Allocate));
            RubyApi.DefineMethod(RubyApi.Interpreter, RubyClass, StringTable.GetString(6511), new RubyApi.NativeFuncTwoArgs(Accept));
        }

        public static RubyValue Wrap(NativeObject target)
        {
            return RubyWrapper<NativeObject>.Unwrap(target, RubyClass);
        }

        private static RubyValue Accept(RubyValue self, RubyValue argument)
        {
            // Accept always returns nil to Ruby; any effect comes from target.Accept acting on the
            // wrapper.
            var target = RubyWrapper<NativeObject>.Unwrap(self);
            var vectorObject = new RubyVectorObject(argument);
            target.Accept(vectorObject);
            return RubyValue.Nil;
        }
    }
}
