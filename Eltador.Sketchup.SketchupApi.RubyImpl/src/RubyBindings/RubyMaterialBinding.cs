/*
 * Defines, at static initialization, a Ruby class whose methods call back into a wrapped .NET
 * ILayerObserver. ToRubyValue binds an observer to that class so that Ruby-side notifications
 * reach it. Each handler unwraps self back to the observer and wraps its Ruby arguments in new
 * LayerList and LayerInfo objects. Every handler returns nil to Ruby.
 */
namespace RubyBindings
{
    using System;
    internal static class RubyMaterialBinding
    {
        private static readonly RubyValue rubyClass;
        /// <summary>
        /// Order matters here: the class must exist before methods can be defined on it. It is
        /// created under the first module, inheriting from the class of the same name (string 3773)
        /// found under the second module. Because this runs before the first use of ToRubyValue,
        /// the class is always ready when an observer is bound.
        /// </summary>
        static RubyMaterialBinding()
        {
            RubyValue parentModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
            RubyValue apiModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
            RubyValue superClass = RubyApi.Interpreter.rb_const_get(apiModule, (RubyId)StringTable.GetString(3773));
            RubyMaterialBinding.rubyClass = RubyApi.Interpreter.rb_define_class_under(parentModule, StringTable.GetString(3773), superClass);
            // The allocator native function is bound to rubyClass and built from
            // RubyWrapper<ILayerObserver>.Allocate.
            RubyValue allocator = RubyApi.CreateNativeFunc(RubyApi.Interpreter, RubyMaterialBinding.rubyClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<ILayerObserver>.Allocate));
            // The four per-layer callbacks use MethodDelegate with (self, layers, layer). The
            // remove-all callback uses NativeFuncTwoArgs because it receives only self and the
            // list.
            RubyApi.DefineMethod(RubyApi.Interpreter, RubyMaterialBinding.rubyClass, StringTable.GetString(3802), new RubyApi.MethodDelegate(RubyMaterialBinding.OnCurrentLayerChanged));
            RubyValue layerAddedMethod = RubyApi.DefineMethod(RubyApi.Interpreter, RubyMaterialBinding.rubyClass, StringTable.GetString(3845), new RubyApi.MethodDelegate(RubyMaterialBinding.OnLayerAdded));
            RubyValue layerChangedMethod = RubyApi.DefineMethod(RubyApi.Interpreter, RubyMaterialBinding.rubyClass, StringTable.GetString(3870), new RubyApi.MethodDelegate(RubyMaterialBinding.OnLayerChanged));
            RubyValue layerRemovedMethod = RubyApi.DefineMethod(RubyApi.Interpreter, RubyMaterialBinding.rubyClass, StringTable.GetString(3899), new RubyApi.MethodDelegate(RubyMaterialBinding.OnLayerRemoved));
            RubyApi.DefineMethod(RubyApi.Interpreter, RubyMaterialBinding.rubyClass, StringTable.GetString(3928), new RubyApi.NativeFuncTwoArgs(RubyMaterialBinding.OnRemoveAllLayers));
        }
        /// <summary>
        /// Passing rubyClass makes the resulting Ruby object an instance of the class defined
        /// above, so Ruby calls on it dispatch to the handlers below.
        /// </summary>
        public static RubyValue ToRubyValue(ILayerObserver observer)
        {
            return RubyWrapper<ILayerObserver>.Unwrap(observer, RubyMaterialBinding.rubyClass);
        }
        /// <summary>
        /// The LayerList and LayerInfo wrappers are created fresh on each notification and hold the
        /// Ruby values passed in.
        /// </summary>
        private static RubyValue OnCurrentLayerChanged(RubyValue self, RubyValue layers, RubyValue layer)
        {
            RubyWrapper<ILayerObserver>.Unwrap(self).OnCurrentLayerChanged(new LayerList(layers), new LayerInfo(layer));
            return RubyValue.Nil;
        }
        private static RubyValue OnLayerAdded(RubyValue self, RubyValue layers, RubyValue layer)
        {
            RubyWrapper<ILayerObserver>.Unwrap(self).OnLayerAdded(new LayerList(layers), new LayerInfo(layer));
            return RubyValue.Nil;
        }
        private static RubyValue OnLayerChanged(RubyValue self, RubyValue layers, RubyValue layer)
        {
            RubyWrapper<ILayerObserver>.Unwrap(self).OnLayerChanged(new LayerList(layers), new LayerInfo(layer));
            return RubyValue.Nil;
        }
        private static RubyValue OnLayerRemoved(RubyValue self, RubyValue layers, RubyValue layer)
        {
            RubyWrapper<ILayerObserver>.Unwrap(self).OnLayerRemoved(new LayerList(layers), new LayerInfo(layer));
            return RubyValue.Nil;
        }
        /// <summary>
        /// Only the list is forwarded, since this callback carries no single layer.
        /// </summary>
        private static RubyValue OnRemoveAllLayers(RubyValue self, RubyValue layers)
        {
            RubyWrapper<ILayerObserver>.Unwrap(self).OnRemoveAllLayers(new LayerList(layers));
            return RubyValue.Nil;
        }
    }
}
