/*
 * Binds a Ruby class to .NET observer objects. The static constructor looks up two module
 * constants and defines a class under the first that inherits from a same-named class in the
 * second. It then registers an allocator and five callback methods on that class. When Ruby calls
 * a callback, it passes self, a collection and an item value; the callback recovers the .NET
 * observer from self, wraps the item as a Material and forwards it, returning nil. CachedPage
 * wraps a Ruby object and turns each of its calls into a Ruby method call named through the string
 * table.
 */
namespace RubyBindings
{
    internal static class PageCacheBinding2
    {
        /// <summary>
        /// Set once by the static constructor, which C# runs before the first use of any member, so
        /// WrapStore and the callbacks always see the defined class.
        /// </summary>
        private static readonly RubyValue rubyClass;

        static PageCacheBinding2()
        {
            var targetModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
            var sourceModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
            // The superclass is looked up inside sourceModule under the same name that the new
            // class gets under targetModule.
            var superClass = RubyApi.Interpreter.rb_const_get(sourceModule, (RubyId)StringTable.GetString(4205));
            rubyClass = RubyApi.Interpreter.rb_define_class_under(targetModule, StringTable.GetString(4205), superClass);

            // The allocator lets Ruby create instances backed by RubyWrapper, which the callbacks
            // later unwrap back into an IMaterialObserver.
            var allocFunc = RubyApi.CreateNativeFunc(RubyApi.Interpreter, rubyClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<IMaterialObserver>.Allocate));
            var addedMethod = RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(4240), new RubyApi.MethodDelegate(OnMaterialAdded));
            var changedMethod = RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(4267), new RubyApi.MethodDelegate(OnMaterialChanged));
            var removedMethod = RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(4300), new RubyApi.MethodDelegate(OnMaterialRemoved));
            var referenceChangedMethod = RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(4333), new RubyApi.MethodDelegate(OnMaterialReferenceChanged));
            var undoRedoMethod = RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(4370), new RubyApi.MethodDelegate(OnMaterialUndoRedo));
        }

        public static RubyValue WrapStore(IMaterialObserver observer) => RubyWrapper<IMaterialObserver>.Unwrap(observer, rubyClass);

        private static RubyValue OnMaterialAdded(RubyValue self, RubyValue materials, RubyValue materialValue)
        {
            var observer = RubyWrapper<IMaterialObserver>.Unwrap(self);
            var material = Material.Wrap(materialValue);
            // Only the added and changed callbacks check IsDeleted and drop deleted materials; the
            // other three forward every material.
            if (!((IDeletable)material).IsDeleted)
                observer.OnMaterialAdded(material);

            return RubyValue.Nil;
        }
        private static RubyValue OnMaterialChanged(RubyValue self, RubyValue materials, RubyValue materialValue)
        {
            var observer = RubyWrapper<IMaterialObserver>.Unwrap(self);
            var material = Material.Wrap(materialValue);
            if (!((IDeletable)material).IsDeleted)
                observer.OnMaterialChanged(material);

            return RubyValue.Nil;
        }
        private static RubyValue OnMaterialRemoved(RubyValue self, RubyValue materials, RubyValue materialValue)
        {
            // The materials argument is ignored here, as in every callback; only self and the item
            // value are used.
            RubyWrapper<IMaterialObserver>.Unwrap(self).OnMaterialRemoved(Material.Wrap(materialValue));
            return RubyValue.Nil;
        }
        private static RubyValue OnMaterialReferenceChanged(RubyValue self, RubyValue materials, RubyValue materialValue)
        {
            RubyWrapper<IMaterialObserver>.Unwrap(self).OnMaterialReferenceChanged(Material.Wrap(materialValue));
            return RubyValue.Nil;
        }
        private static RubyValue OnMaterialUndoRedo(RubyValue self, RubyValue materials, RubyValue materialValue)
        {
            RubyWrapper<IMaterialObserver>.Unwrap(self).OnMaterialUndoRedo(Material.Wrap(materialValue));
            return RubyValue.Nil;
        }
    }

    public class CachedPage : ILayerBase, IRubyHandle
    {
        public CachedPage(RubyValue value) : base(value) { }

        public void PinValue(PinnableValue value)
        {
            // Passes the pinned value's underlying Ruby handle, not the .NET wrapper, to the Ruby
            // method.
            var result = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(291), ((IEntityHandle2)value).Value);
            // A normal GCHandle keeps the .NET object reachable for the garbage collector for as
            // long as the handle is allocated.
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(value);
        }
        public void Reset()
        {
            var result = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(308));
        }
        /// <summary>
        /// Converts name to a RubyValue and wraps the Ruby result in a new CachedPage, so each call
        /// returns a fresh wrapper.
        /// </summary>
        public IRubyHandle Derive(string name) => new CachedPage(RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(4411), (RubyValue)name));
    }
}
