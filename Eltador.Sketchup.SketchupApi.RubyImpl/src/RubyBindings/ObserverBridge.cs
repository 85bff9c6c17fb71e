/*
 * Defines a Ruby subclass whose callback methods run C# handlers, and each handler passes the
 * event on to the IFaceObserver held inside the receiving Ruby instance. The static constructor
 * runs before WrapObserver is first used, so ObserverClass is set before any observer is wrapped.
 * To build the class, the constructor looks up two constants on Object, takes the superclass from
 * under the second and defines the new class under the first. Each handler wraps the Ruby entities
 * argument in a new FaceCollection and returns nil to Ruby.
 */
using System;
using Eltador.Common;
using Eltador.RubyApi;
using Eltador.Sketchup.SketchupApi;

namespace RubyBindings
{
    /// <summary>
    /// Defines a Ruby observer class and forwards its callbacks to <see cref="IFaceObserver"/> implementations.
    /// </summary>
    internal static class ObserverBridge
    {
        private static readonly RubyValue ObserverClass;

        static ObserverBridge()
        {
            RubyValue rootModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
            RubyValue apiModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
            RubyValue superClass = RubyApi.Interpreter.rb_const_get(apiModule, (RubyId)StringTable.GetString(1732));
            ObserverClass = RubyApi.Interpreter.rb_define_class_under(rootModule, StringTable.GetString(1732), superClass);
            RubyValue allocator = RubyApi.CreateNativeFunc(RubyApi.Interpreter, ObserverClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<IFaceObserver>.Allocate));
            // Three callbacks receive the receiver plus two arguments through MethodDelegate; the
            // erase callback gets only the entities, so it is registered through
            // NativeFuncTwoArgs, the receiver counted as one of the two.
            RubyApi.DefineMethod(RubyApi.Interpreter, ObserverClass, StringTable.GetString(1765), new RubyApi.MethodDelegate(OnElementAdded));
            RubyValue modified = RubyApi.DefineMethod(RubyApi.Interpreter, ObserverClass, StringTable.GetString(1794), new RubyApi.MethodDelegate(OnElementModified));
            RubyValue removed = RubyApi.DefineMethod(RubyApi.Interpreter, ObserverClass, StringTable.GetString(1829), new RubyApi.MethodDelegate(OnElementRemoved));
            RubyValue erased = RubyApi.DefineMethod(RubyApi.Interpreter, ObserverClass, StringTable.GetString(1862), new RubyApi.NativeFuncTwoArgs(OnEraseEntities));
        }

        public static RubyValue WrapObserver(IFaceObserver observer)
        {
            // ObserverClass is passed along with the observer, which ties the Ruby value to the
            // class whose methods are the handlers below.
            return RubyWrapper<IFaceObserver>.Unwrap(observer, ObserverClass);
        }

        private static RubyValue OnElementAdded(RubyValue instance, RubyValue entities, RubyValue element)
        {
            // The receiver is unwrapped back to its C# observer, and the element argument is
            // wrapped with RubyEntity.WrapEntity.
            RubyWrapper<IFaceObserver>.Unwrap(instance).OnElementAdded(new FaceCollection(entities), RubyEntity.WrapEntity(element));
            return RubyValue.Nil;
        }

        private static RubyValue OnElementModified(RubyValue instance, RubyValue entities, RubyValue element)
        {
            RubyWrapper<IFaceObserver>.Unwrap(instance).OnElementModified(new FaceCollection(entities), RubyEntity.WrapEntity(element));
            return RubyValue.Nil;
        }

        private static RubyValue OnElementRemoved(RubyValue instance, RubyValue entities, RubyValue entityId)
        {
            // The removed element arrives as a Ruby integer id, not an entity; it is converted to
            // long and then narrowed to int for EntityId.
            RubyWrapper<IFaceObserver>.Unwrap(instance).OnElementRemoved(new FaceCollection(entities), new EntityId((int)(long)entityId));
            return RubyValue.Nil;
        }

        private static RubyValue OnEraseEntities(RubyValue instance, RubyValue entities)
        {
            RubyWrapper<IFaceObserver>.Unwrap(instance).OnEraseEntities(new FaceCollection(entities));
            return RubyValue.Nil;
        }
    }
}
