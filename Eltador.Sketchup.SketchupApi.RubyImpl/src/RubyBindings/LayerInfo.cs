/*
 * LayerInfo is a read-only wrapper over a Ruby layer value. Its method ids are resolved once in
 * the static constructor. That constructor also evaluates Ruby source and fetches a module
 * constant, CompareModule, which IsLayerZero relies on.
 */
using Eltador.Common.Utilities;
using Ruby;

namespace RubyBindings {
    internal class LayerInfo : RubyEntity, IArgumentValue, IDeletable {
        private static readonly RubyId VisibleId;
        private static readonly RubyId NameId;
        private static readonly RubyValue CompareModule;
        private const string CheckLayerZeroName = "check_layer_zero";
        private static readonly RubyId CompareId;
        static LayerInfo() {
            VisibleId = (RubyId)StringTable.GetString(368);
            NameId = (RubyId)StringTable.GetString(1275);
            CompareId = (RubyId)StringTable.GetString(3325);
            // The evaluated source is built from the same table strings that name the constant
            // fetched below and the compare method, so it must run before rb_const_get.
            RubyApi.Interpreter.rb_eval_string(string.Format(StringTable.GetString(3358),
            StringTable.GetString(3722),
            StringTable.GetString(3325)));
            RubyValue module = RubyApi.Interpreter.rb_define_module(StringTable.GetString(529));
            CompareModule = RubyApi.Interpreter.rb_const_get(module,
            (RubyId)StringTable.GetString(3722));
        }
        public LayerInfo(RubyValue value) : base(value) {
        }
        public bool IsVisible =>
        (bool)RubyApi.CallMethod(RubyApi.Interpreter, base.Value,
        VisibleId);
        /// <summary>
        /// Passes this entity to the compare method on CompareModule and returns true only when the
        /// result is exactly 0.
        /// </summary>
        public bool IsLayerZero =>
        (int)(long)RubyApi.CallMethod(RubyApi.Interpreter, CompareModule,
        CompareId, base.Value) == 0;
        public string Name =>
        (string)RubyApi.CallMethod(
        RubyApi.Interpreter, base.Value,
        NameId);
    }
}
