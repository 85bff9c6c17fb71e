/*
 * Wraps a Ruby entity so C# code can check its validity and attach or detach observers, and
 * defines the Ruby class through which an entity observer is called back. Attach and Detach turn
 * the C# observer into a Ruby object via EntityObserverBinding, whose static constructor defines
 * that class first. When Ruby invokes the change callback, the entity argument is handed to the
 * observer wrapped in a new EntityHandle.
 */
using System;
using GlmSharp;

namespace RubyBindings
{
    internal class EntityHandle : RubyEntity, IRenderingOptions, IDeletable
    {
        public EntityHandle(RubyValue value) : base(value) { }

        /// <summary>
        /// Calls a Ruby method with one string argument and casts the Ruby result to bool on every
        /// read; nothing is cached.
        /// </summary>
        public bool IsValid { get { return (bool)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(737), (RubyValue)StringTable.GetString(2760)); } }
        public void Attach(IEntityObserver observer)
        {
            RubyValue rubyObserver = EntityObserverBinding.ToRubyValue(observer);
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1607), rubyObserver);
        }
        public void Detach(IEntityObserver observer)
        {
            RubyValue rubyObserver = EntityObserverBinding.ToRubyValue(observer);
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1632), rubyObserver);
        }
    }
    internal static class EntityObserverBinding
    {
        private static readonly RubyValue rubyClass;
        /// <summary>
        /// A class of one name is defined under the first module, subclassing the same-named class
        /// from the second, and is given an allocator and one callback method.
        /// </summary>
        static EntityObserverBinding()
        {
            RubyValue parentModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
            RubyValue libraryModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
            RubyValue baseClass = RubyApi.Interpreter.rb_const_get(libraryModule, (RubyId)StringTable.GetString(2797));
            rubyClass = RubyApi.Interpreter.rb_define_class_under(parentModule, StringTable.GetString(2797), baseClass);
            RubyApi.CreateNativeFunc(RubyApi.Interpreter, rubyClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<IEntityObserver>.Allocate));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(2846), new RubyApi.MethodDelegate(OnChanged));
        }
        public static RubyValue ToRubyValue(IEntityObserver observer)
        {
            return RubyWrapper<IEntityObserver>.Unwrap(observer, rubyClass);
        }
        private static RubyValue OnChanged(RubyValue self, RubyValue entity, RubyValue argument)
        {
            RubyWrapper<IEntityObserver>.Unwrap(self).OnChanged(new EntityHandle(entity));
            return RubyValue.Nil;
        }
    }
}
