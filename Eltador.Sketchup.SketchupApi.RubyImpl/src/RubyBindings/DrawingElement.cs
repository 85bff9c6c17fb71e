/*
 * Holds the members shared by drawable Ruby entities: visibility, layer, material, bounding box,
 * whether the element sits directly in the model, and the entities collection that contains it.
 * Each property calls Ruby methods on the wrapped value at each access and wraps or converts the
 * result, so nothing is cached.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using GlmSharp;

namespace RubyBindings
{
    internal class DrawingElement : RubyEntity, IDrawable, IEntity
    {
        public DrawingElement(RubyValue value) : base(value) {}

        /// <summary>
        /// visible? keeps its question mark because that is the Ruby method's actual name.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")] [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId visible = (RubyId) "visible?";

        [SuppressMessage("ReSharper", "InconsistentNaming")] [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId layer = (RubyId) "layer";

        [SuppressMessage("ReSharper", "InconsistentNaming")] [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId material = (RubyId) "material";

        [SuppressMessage("ReSharper", "InconsistentNaming")] [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId bounds = (RubyId) "bounds";

        [SuppressMessage("ReSharper", "InconsistentNaming")] [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId parent = (RubyId) "parent";

        [SuppressMessage("ReSharper", "InconsistentNaming")] [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static readonly RubyId model = (RubyId) "model";

        public bool IsVisible => (bool) RubyApi.CallMethod(RubyApi.Interpreter, Value, visible);
        public IArgumentValue Layer => new LayerInfo(RubyApi.CallMethod(RubyApi.Interpreter, Value, layer));
        /// <summary>
        /// The Ruby material value goes to Material.Wrap rather than a constructor.
        /// </summary>
        public IMaterial Material => RubyBindings.Material.Wrap(RubyApi.CallMethod(RubyApi.Interpreter, Value, material));

        public Tuple<dvec3, dvec3> Bounds
        {
            get
            {
                // Two further Ruby calls follow on the bounds object, one for min and one for max,
                // and each result is converted to a dvec3.
                RubyValue rbBounds = RubyApi.CallMethod(RubyApi.Interpreter, Value, bounds);
                dvec3 min = VectorConverter.FromRubyVector(RubyApi.CallMethod(RubyApi.Interpreter, rbBounds, (RubyId) "min"));
                dvec3 max = VectorConverter.FromRubyVector(RubyApi.CallMethod(RubyApi.Interpreter, rbBounds, (RubyId) "max"));
                return new Tuple<dvec3, dvec3>(min, max);
            }
        }

        public bool IsTopLevel
        {
            // True when the parent object equals the model, meaning the element is not nested
            // inside a definition or group. This costs two Ruby calls per read.
            get => RubyValue.AreEqual(RubyApi.CallMethod(RubyApi.Interpreter, Value, parent), RubyApi.CallMethod(RubyApi.Interpreter, Value, model));
        }

        public IEntities Host
        {
            // Takes the parent first, then calls entities on it, so the result wraps the
            // collection that holds this element.
            get { RubyValue parentValue = RubyApi.CallMethod(RubyApi.Interpreter, Value, parent); return new FaceCollection( RubyApi.CallMethod(RubyApi.Interpreter, parentValue, (RubyId) "entities") ); }
        }
    }
}
