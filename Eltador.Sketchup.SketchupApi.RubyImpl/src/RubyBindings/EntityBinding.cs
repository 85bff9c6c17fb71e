/*
 * Exposes a C# page observer to Ruby as an instance of a Ruby class defined when this type is
 * first used, and sends that class's callbacks back to the observer. The static constructor builds
 * the class and registers its allocator and three methods. Each callback unwraps the receiving
 * Ruby object to its observer, wraps the Ruby arguments in C# types and forwards them, then
 * returns nil.
 */
using System;

using GlmSharp;

namespace RubyBindings
{
    internal static class EntityBinding
    {
        private static readonly RubyValue rubyClass;
        static EntityBinding()
        {
            // The new class is defined under the first module but subclasses a class of the same
            // name looked up in the second, so instances also inherit that base class's Ruby
            // methods.
            RubyValue parentModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
            RubyValue libraryModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
            RubyValue baseClass = RubyApi.Interpreter.rb_const_get(libraryModule, (RubyId)StringTable.GetString(2696));
            rubyClass = RubyApi.Interpreter.rb_define_class_under(parentModule, StringTable.GetString(2696), baseClass);
            RubyApi.CreateNativeFunc(RubyApi.Interpreter, rubyClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<IPageObserver>.Allocate));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(2723), new RubyApi.NativeFuncTwoArgs(OnContentsModified));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(1765), new RubyApi.MethodDelegate(OnElementAdded));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(1829), new RubyApi.MethodDelegate(OnElementRemoved));
        }
        /// <summary>
        /// The static constructor runs before this method's first call, so the class passed on here
        /// is already defined.
        /// </summary>
        public static RubyValue ToRubyValue(IPageObserver observer)
        {
            return RubyWrapper<IPageObserver>.Unwrap(observer, rubyClass);
        }
        private static RubyValue OnContentsModified(RubyValue self, RubyValue pages)
        {
            // Registered through a two-argument delegate, so Ruby supplies only the collection
            // besides the receiver.
            RubyWrapper<IPageObserver>.Unwrap(self).OnContentsModified(new PageCollection(pages));
            return RubyValue.Nil;
        }
        private static RubyValue OnElementAdded(RubyValue self, RubyValue pages, RubyValue page)
        {
            RubyWrapper<IPageObserver>.Unwrap(self).OnElementAdded(new PageCollection(pages), new Entity(page));
            return RubyValue.Nil;
        }
        private static RubyValue OnElementRemoved(RubyValue self, RubyValue pages, RubyValue page)
        {
            RubyWrapper<IPageObserver>.Unwrap(self).OnElementRemoved(new PageCollection(pages), new Entity(page));
            return RubyValue.Nil;
        }
    }
}
