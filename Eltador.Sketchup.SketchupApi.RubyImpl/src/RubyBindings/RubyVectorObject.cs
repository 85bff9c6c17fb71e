/*
 * Adapts a Ruby object, held in the Value passed to the base constructor, to C# calls. Each member
 * calls one Ruby method on Value by a StringTable name, converting arguments with VectorConverter,
 * ColorWrapper or casts and converting results back. The class keeps no state of its own beyond
 * Value. SetVertices, SetTriangles and Append call one shared Ruby method and differ only in the
 * leading integer they pass: 6, 4 or 2.
 */
using System;
using Eltador.RubyApi;
using Eltador.Sketchup.SketchupApi;
using GlmSharp;

namespace RubyBindings {
    #pragma warning disable 0108, 0114, 0219, 1591
    internal class RubyVectorObject : ILayerBase
        , IRubyArgument
    {
        public RubyVectorObject(RubyValue value)
            : base(value)
        {
        }
        /// <summary>
        /// Each read makes a fresh Ruby call and wraps its result in a new TransformWrapper.
        /// </summary>
        public DvecHandle Duplicate
        {
            get
            {
                return new TransformWrapper(RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(2450)));
            }
        }
        /// <summary>
        /// Converting through RubyClassRegistry.Wrap gives the Ruby side an object of the class
        /// registered there, and runs that registry's static constructor on first use.
        /// </summary>
        public void Push(NativeObject target)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1607), RubyClassRegistry.Wrap(target));
        }
        public void Reset()
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6060));
        }
        public void SetName(string name)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(120), (RubyValue)name);
        }
        /// <summary>
        /// The color is converted by ColorWrapper.ToRubyColor before the call.
        /// </summary>
        public void SetSize(SketchupColor color)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6081), ColorWrapper.ToRubyColor(color));
        }
        /// <summary>
        /// GetShapeCode runs first, so an unmapped kind throws before Ruby is called, and Unknown
        /// sends an empty string.
        /// </summary>
        public void SetMode(ShapeKind kind)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6110), (RubyValue)GetShapeCode(kind));
        }
        public void SetIndex(int index)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6137), (RubyValue)index);
        }
        /// <summary>
        /// The axis is sent as its underlying integer value.
        /// </summary>
        public void AddSegment(GlmSharp.dvec3 point, int count, Axis axis, SketchupColor color)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6160),
                VectorConverter.ToRubyVector(point), (RubyValue)count, (RubyValue)(int)axis,
                ColorWrapper.ToRubyColor(color));
        }
        public void Connect(GlmSharp.dvec3 start, GlmSharp.dvec3 end)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6183),
                VectorConverter.ToRubyVector(start),
                VectorConverter.ToRubyVector(end));
        }
        /// <summary>
        /// All points become one Ruby array, so four points send the tag 6 and a four-element
        /// array; no length check is made here.
        /// </summary>
        public void SetVertices(GlmSharp.dvec3[] points)
        {
            var values = Array.ConvertAll(points,
                VectorConverter.ToRubyVector);
            RubyApi.CallMethod(RubyApi.Interpreter, Value,
                (RubyId)StringTable.GetString(3286), (RubyValue)6,
                RubyApi.Interpreter.rb_ary_new_from_values(values.Length, values));
        }
        /// <summary>
        /// Length must be a multiple of three: six points pass, seven throw before any Ruby call,
        /// and an empty array passes.
        /// </summary>
        public void SetTriangles(GlmSharp.dvec3[] points)
        {
            if (points.Length % 3 != 0)
                throw new System.ArgumentException(StringTable.GetString(6204), StringTable.GetString(6241));
            var values = Array.ConvertAll(points,
                VectorConverter.ToRubyVector);
            RubyApi.CallMethod(RubyApi.Interpreter, Value,
                (RubyId)StringTable.GetString(3286), (RubyValue)4,
                RubyApi.Interpreter.rb_ary_new_from_values(values.Length, values));
        }
        /// <summary>
        /// Being params, it takes separate points or an array; the tag 2 precedes the array.
        /// </summary>
        public void Append(params GlmSharp.dvec3[] points)
        {
            var values = Array.ConvertAll(points,
                VectorConverter.ToRubyVector);
            RubyApi.CallMethod(RubyApi.Interpreter, Value,
                (RubyId)StringTable.GetString(3286), (RubyValue)2,
                RubyApi.Interpreter.rb_ary_new_from_values(values.Length, values));
        }
        /// <summary>
        /// Each 2D point is lifted to a dvec3 through its xy, then sent to a separate Ruby method
        /// with the tag 4.
        /// </summary>
        public void AppendUv(params GlmSharp.dvec2[] points)
        {
            var values = Array.ConvertAll(points,
                c => VectorConverter.ToRubyVector(new dvec3(c.xy)));
            RubyApi.CallMethod(RubyApi.Interpreter, Value,
                (RubyId)StringTable.GetString(6254), (RubyValue)4,
                RubyApi.Interpreter.rb_ary_new_from_values(values.Length, values));
        }
        /// <summary>
        /// The Ruby result is read back as a 3D vector and only its x and y are kept.
        /// </summary>
        public GlmSharp.dvec2 ToXy(GlmSharp.dvec3 point)
        {
            return VectorConverter.FromRubyVector(RubyApi.CallMethod(RubyApi.Interpreter,
                Value, (RubyId)StringTable.GetString(6267),
                VectorConverter.ToRubyVector(point))).xy;
        }
        /// <summary>
        /// The result must cast to RubyValue[] with at least two elements; the first two become the
        /// tuple.
        /// </summary>
        public Tuple<dvec3, dvec3> Split(int first, int second)
        {
            var o = (RubyValue[]) RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6294), (RubyValue)first, (RubyValue)second);
            return new Tuple<dvec3, dvec3>(
                VectorConverter.FromRubyVector(o[0]),
                VectorConverter.FromRubyVector(o[1]));
        }
        /// <summary>
        /// Three calls in order: one on Value yields an intermediate object, the next passes first
        /// and second to it, and the last result is wrapped; a wrapped entity that is not an
        /// IComponentInstance gives null.
        /// </summary>
        public IComponentInstance Slice(int first, int second)
        {
            var o = RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6309));
            RubyApi.CallMethod(RubyApi.Interpreter, o, (RubyId)StringTable.GetString(6332), (RubyValue)first, (RubyValue)second);
            return RubyEntity.WrapEntity(RubyApi.CallMethod(RubyApi.Interpreter, o, (RubyId)StringTable.GetString(6347))) as
                IComponentInstance;
        }
        /// <summary>
        /// The argument count follows which bounds are null: none when lower is null, even if upper
        /// is set; one when only upper is null; two otherwise.
        /// </summary>
        public void SetBounds(ILayer lower = null,
            ILayer upper = null)
        {
            if (lower==null)
                RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6370));
            else if (upper == null)
                RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6370),
                    lower.Value);
            else
                RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6370),
                    lower.Value, upper.Value);
        }
        public void Draw(GlmSharp.dvec3 start, GlmSharp.dvec3 end)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6399), VectorConverter.ToRubyVector(start), VectorConverter.ToRubyVector(end));
        }

        public int Size
        {
            // The Ruby result is unboxed as long, then narrowed to int.
            get => (int)(long)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6438));
        }

        public int Capacity
        {
            get => (int)(long)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(6453));
        }

        /// <summary>
        /// Maps the four named kinds to table strings, Unknown to an empty string, and throws
        /// ArgumentException for any other value.
        /// </summary>
        private static string GetShapeCode(ShapeKind kind)
        {
            switch (kind)
            {
                case ShapeKind.L:
                    return StringTable.GetString(6470);
                case ShapeKind.P:
                    return StringTable.GetString(6473);
                case ShapeKind.T:
                    return StringTable.GetString(6476);
                case ShapeKind.U:
                    return StringTable.GetString(6479);
                case ShapeKind.Unknown:
                    return "";
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Its values equal the leading integers that SetVertices, SetTriangles and Append pass to
        /// their shared Ruby method.
        /// </summary>
        private enum Arity
        {
            Two = 2,
            Four = 4,
            Six = 6,
        }
    }
} 
