/*
 * Wraps a Ruby collection so C# can list its elements, set its contents to one entity and register
 * observers, and defines the Ruby observer class whose callbacks report changes to such a
 * collection. AddObserver converts a C# observer through ObserverBinding, whose static constructor
 * defines that class first. Each callback wraps the collection in a new ObserverSet and any
 * element through RubyEntity.WrapEntity before forwarding to the observer.
 */
using System;

namespace RubyBindings
{
    internal class ObserverSet : ILayerBase, IObserverSet
    {
        public ObserverSet(RubyValue value) : base(value) { }

        public IDeletable[] ToArray()
        {
            // The Ruby result is cast to a RubyValue array and each element is wrapped by
            // RubyEntity.WrapEntity, so the returned array has one entry per Ruby element.
            return Array.ConvertAll<RubyValue, IDeletable>((RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(779)), RubyEntity.WrapEntity);
        }

        public void Set(IDeletable entity)
        {
            // A no-argument call on the collection runs before the entity is passed in; the entity
            // must implement IEntityHandle2, or the cast throws InvalidCastException after the
            // first call has already run.
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2897));
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2623), ((IEntityHandle2)entity).Value);
        }

        public void AddObserver(IObserver observer)
        {
            RubyValue rubyObserver = ObserverBinding.ToRubyValue(observer);
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1607), rubyObserver);
        }
    }
    internal static class ObserverBinding
    {
        private static readonly RubyValue rubyClass;
        static ObserverBinding()
        {
            RubyValue parentModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
            RubyValue libraryModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
            RubyValue baseClass = RubyApi.Interpreter.rb_const_get(libraryModule, (RubyId)StringTable.GetString(2908));
            rubyClass = RubyApi.Interpreter.rb_define_class_under(parentModule, StringTable.GetString(2908), baseClass);
            RubyApi.CreateNativeFunc(RubyApi.Interpreter, rubyClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<IObserver>.Allocate));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(2943), new RubyApi.MethodDelegate(OnElementAdded));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(2976), new RubyApi.NativeFuncTwoArgs(OnContentsModified));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(3019), new RubyApi.NativeFuncTwoArgs(OnCleared));
            // Both this callback name and the next are bound to OnElementChanged, so either Ruby
            // event reaches the observer's same method.
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(3056), new RubyApi.MethodDelegate(OnElementChanged));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(3093), new RubyApi.MethodDelegate(OnElementChanged));
        }
        public static RubyValue ToRubyValue(IObserver observer)
        {
            return RubyWrapper<IObserver>.Unwrap(observer, rubyClass);
        }
        private static RubyValue OnElementAdded(RubyValue self, RubyValue set, RubyValue element)
        {
            RubyWrapper<IObserver>.Unwrap(self).OnElementAdded(new ObserverSet(set), RubyEntity.WrapEntity(element));
            return RubyValue.Nil;
        }
        /// <summary>
        /// Bound through a two-argument delegate, so Ruby supplies only the collection besides the
        /// receiver; OnCleared is bound the same way.
        /// </summary>
        private static RubyValue OnContentsModified(RubyValue self, RubyValue set)
        {
            RubyWrapper<IObserver>.Unwrap(self).OnContentsModified(new ObserverSet(set));
            return RubyValue.Nil;
        }
        private static RubyValue OnCleared(RubyValue self, RubyValue set)
        {
            RubyWrapper<IObserver>.Unwrap(self).OnCleared(new ObserverSet(set));
            return RubyValue.Nil;
        }
        private static RubyValue OnElementChanged(RubyValue self, RubyValue set, RubyValue element)
        {
            RubyWrapper<IObserver>.Unwrap(self).OnElementChanged(new ObserverSet(set), RubyEntity.WrapEntity(element));
            return RubyValue.Nil;
        }
    }
}
