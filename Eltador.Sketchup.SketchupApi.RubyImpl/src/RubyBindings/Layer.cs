/*
 * Layer wraps a Ruby object held in base.Value and turns each property read or method call into a
 * call on that object through RubyApi.CallMethod, with the method id looked up by index in
 * StringTable and cast to RubyId. Nothing is cached, so every access makes a fresh Ruby call.
 * Results are converted by kind: bools, strings and integers are cast directly, vectors go through
 * VectorConverter and matrices through Mat4Converter, and entity results are wrapped by
 * RubyEntity.WrapEntity.
 */
using Eltador.Common.Utilities;
using GlmSharp;
using Ruby;

namespace RubyBindings {
    public class Layer : ILayerBase, ILayer {

        public Layer(RubyValue value) : base(value) {
        }
        public bool IsVisible =>
        (bool)RubyApi.CallMethod(
        RubyApi.Interpreter, base.Value,
        (RubyId)StringTable.GetString(3149));
        /// <summary>
        /// Casting through object lets this compile, but it throws InvalidCastException at run time
        /// if the wrapped entity does not implement IGroup.
        /// </summary>
        public IGroup Parent =>
        (IGroup)(object)RubyEntity.WrapEntity(
        RubyApi.CallMethod(RubyApi.Interpreter, base.Value,
        (RubyId)StringTable.GetString(3166)));
        public IChild Owner =>
        (IChild)(object)RubyEntity.WrapEntity(
        RubyApi.CallMethod(RubyApi.Interpreter, base.Value,
        (RubyId)StringTable.GetString(3175)));
        public dvec3 Position =>
        VectorConverter.FromRubyVector(RubyApi.CallMethod(
        RubyApi.Interpreter, base.Value,
        (RubyId)StringTable.GetString(3184)));
        public string Name =>
        (string)RubyApi.CallMethod(
        RubyApi.Interpreter, base.Value,
        (RubyId)StringTable.GetString(105));
        public mat4 Transform =>
        Mat4Converter.FromRubyMatrix(RubyApi.CallMethod(
        RubyApi.Interpreter, base.Value,
        (RubyId)StringTable.GetString(1379)));
        public bool IsLocked =>
        (bool)RubyApi.CallMethod(
        RubyApi.Interpreter, base.Value,
        (RubyId)StringTable.GetString(3201));
        public IDeletable Container =>
        RubyEntity.WrapEntity(
        RubyApi.CallMethod(RubyApi.Interpreter, base.Value,
        (RubyId)StringTable.GetString(3214)));
        /// <summary>
        /// Calls the looked-up method with no arguments and discards the returned value.
        /// </summary>
        public void Detach() {
            RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, base.Value,
            (RubyId)StringTable.GetString(2897));
        }
        /// <summary>
        /// The child must implement IEntityHandle2, or the cast throws; only its underlying Ruby
        /// value is passed.
        /// </summary>
        public void Attach(
        ILayer child
        ) {
            RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, base.Value,
            (RubyId)StringTable.GetString(3227),
            ((IEntityHandle2)(object)child).Value);
        }
        public int GetIndex() {
            // The Ruby integer comes back as a long and is then narrowed to int.
            return (int)(long)RubyApi.CallMethod(
            RubyApi.Interpreter, base.Value,
            (RubyId)StringTable.GetString(3238));
        }
        public int GetCount() {
            return (int)(long)RubyApi.CallMethod(
            RubyApi.Interpreter, base.Value,
            (RubyId)StringTable.GetString(3275));
        }
        public void SetOwner(
        IRubyArgument owner
        ) {
            RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, base.Value,
            (RubyId)StringTable.GetString(3286),
            ((IEntityHandle2)(object)owner).Value);
        }
        /// <summary>
        /// The same Ruby method is called with three or four arguments, so a null layer is left out
        /// rather than passed. For example, Invoke(a, 2, 5, null) sends a's value, 2 and 5, and
        /// Invoke(a, 2, 5, l) adds l's value as a fourth argument.
        /// </summary>
        public bool Invoke(
        IRubyArgument argument,
        int first,
        int second,
        ILayer layer
        ) {
            if ((object)layer == null) {
                return (bool)RubyApi.CallMethod(
                RubyApi.Interpreter, base.Value,
                (RubyId)StringTable.GetString(3295),
                ((IEntityHandle2)(object)argument).Value, (RubyValue)first, (RubyValue)second);
            }
            return (bool)RubyApi.CallMethod(
            RubyApi.Interpreter, base.Value,
            (RubyId)StringTable.GetString(3295),
            ((IEntityHandle2)(object)argument).Value, (RubyValue)first, (RubyValue)second, ((IEntityHandle2)(object)layer).Value);
        }
        public void SetPosition(
        dvec3 position
        ) {
            // The dvec3 is converted to a Ruby vector before the call.
            RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, base.Value,
            (RubyId)StringTable.GetString(3304),
            VectorConverter.ToRubyVector(position));
        }
    }
}
