/*
 * LayerList wraps a Ruby collection of layers. It forwards observer registration to that
 * collection and lists its members by count and index, wrapping each one as a LayerInfo.
 */
using System;
using Eltador.Common.Utilities;
using Ruby;

namespace RubyBindings {
    internal class LayerList : RubyEntity, IArgument, IDeletable {
        public LayerList(RubyValue value) : base(value) {
        }
        private static readonly RubyId ItemId = (RubyId)
        StringTable.GetString(3768);
        /// <summary>
        /// The observer is converted to a Ruby value by RubyMaterialBinding.ToRubyValue before
        /// being passed on.
        /// </summary>
        public void AddObserver(ILayerObserver observer) {
            RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, base.Value,
            (RubyId)StringTable.GetString(1607),
            RubyMaterialBinding.ToRubyValue(observer));
        }
        public void RemoveObserver(ILayerObserver observer) {
            RubyApi.CallMethod(RubyApi.Interpreter, base.Value,
            (RubyId)StringTable.GetString(1632),
            RubyMaterialBinding.ToRubyValue(observer));
        }
        public IArgumentValue[] GetAllLayers() {
            // Reads the count first, then fetches each item by index. A count of 3 fetches indices
            // 0, 1 and 2, and a count of 0 returns an empty array.
            int count = (int)(long)RubyApi.CallMethod(
            RubyApi.Interpreter, base.Value,
            (RubyId)StringTable.GetString(3755));
            RubyValue[] values = new RubyValue[count];
            for (int i = 0; i < count; i++) {
                values[i] = RubyApi.CallMethod(RubyApi.Interpreter, base.Value,
                ItemId, (RubyValue)i);
            }
            return Array.ConvertAll<RubyValue, IArgumentValue>(values, value =>
            new LayerInfo(value));
        }
    }
}
