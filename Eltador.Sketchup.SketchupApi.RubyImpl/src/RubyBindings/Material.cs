/*
 * Presents a Ruby-side material object as an IMaterial. Each member forwards to a Ruby method on
 * the held value through RubyApi.CallMethod, with method names looked up from StringTable by
 * index, and casts the reply to the .NET type. Wrap is the only way to create instances: nil
 * becomes null, a deleted entity becomes a DeletedMaterial whose members all throw, and anything
 * else becomes a live Material. The color constant and the delta selector delegate are resolved
 * once and shared by all instances.
 */
namespace RubyBindings
{
    using System;
    internal class Material : RubyEntity, IMaterial, IDeletable
    {
        /// <summary>
        /// Private so that every instance comes from Wrap, which has already ruled out nil and
        /// deleted values.
        /// </summary>
        private Material(RubyValue value) : base(value)
        {
        }
        /// <summary>
        /// Looked up once, as a constant on ObserverHub.SketchupModule, when the type is first
        /// initialized. The Color setter calls a method on it with four integer channels to build
        /// the Ruby color it then assigns.
        /// </summary>
        private static readonly RubyValue colorClass = RubyApi.Interpreter.rb_const_get(ObserverHub.SketchupModule, (RubyId)StringTable.GetString(1115));
        public double Alpha
        {
            get
            {
                // The Ruby reply becomes a double through RubyValue's explicit conversion, with no
                // range check on this side.
                return (double)RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(1077));
            }
            set
            {
                RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(3963), (RubyValue)value);
            }
        }
        public SketchupColor Color
        {
            get
            {
                // The raw Ruby color is wrapped in a new ColorWrapper on every read, so two reads
                // give two distinct objects.
                return new ColorWrapper(RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(3976)));
            }
            set
            {
                // A null SketchupColor is sent as RubyValue.Nil. Otherwise each channel is widened
                // to int and passed in the order red, green, blue, alpha. For example, channels
                // (255, 128, 0, 255) produce a call with 255, 128, 0, 255.
                RubyValue color = ((object)value != null) ? RubyApi.CallMethod(RubyApi.Interpreter, Material.colorClass, (RubyId)StringTable.GetString(245), (RubyValue)(int)value.Red, (RubyValue)(int)value.Green, (RubyValue)(int)value.Blue, (RubyValue)(int)value.Alpha) : RubyValue.Nil;
                RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(3987), color);
            }
        }
        public MaterialKind MaterialType
        {
            get
            {
                // The reply is converted to long, narrowed to int, then cast to MaterialKind, so
                // the enum's numbers must match the integers Ruby returns.
                return (MaterialKind)(int)(long)RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(4000));
            }
        }
        public ColorizeMode ColorizeType
        {
            get
            {
                return (ColorizeMode)(int)(long)RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(4025));
            }
            set
            {
                // The enum goes to Ruby as its int value, the same numbering the getter reads
                // back.
                RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(4052), (RubyValue)(int)value);
            }
        }
        public double[] ColorizeDeltas
        {
            get
            {
                // The reply is cast to a RubyValue array and each element is converted to double
                // in order, so the result has the same length as the Ruby array.
                RubyValue[] deltas = (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(4081));
                Func<RubyValue, double> selector;
                // The selector delegate is built on the first read and stored in
                // DeltaFunctions.DeltaSelector, and later reads reuse it.
                if ((selector = Material.DeltaFunctions.DeltaSelector as Func<RubyValue, double>) == null)
                {
                    selector = (Material.DeltaFunctions.DeltaSelector = new Func<RubyValue, double>(Material.DeltaFunctions.Instance.ToDouble));
                }
                return System.Linq.Enumerable.ToArray<double>(System.Linq.Enumerable.Select<RubyValue, double>(deltas, selector));
            }
        }
        public string Name
        {
            get
            {
                return (string)RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(1275));
            }
        }
        public string DisplayName
        {
            get
            {
                return (string)RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(4112));
            }
        }
        public MaterialTexture Texture
        {
            get
            {
                // ImageEntity.WrapEntity turns the raw Ruby reply into the MaterialTexture
                // returned here.
                return ImageEntity.WrapEntity(RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(4137)));
            }
        }
        public bool UsesAlpha
        {
            get
            {
                return (bool)RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(4152));
            }
        }
        public void SetTexture(string filename)
        {
            // The file name is converted to a RubyValue and passed as the only argument.
            RubyValue result = RubyApi.CallMethod(RubyApi.Interpreter, base.Value, (RubyId)StringTable.GetString(4173), (RubyValue)filename);
        }
        /// <summary>
        /// Each call builds a new wrapper around the same Ruby value. Callers must handle null,
        /// returned for nil. A DeletedMaterial is built first only so its IsDeleted check can run,
        /// and it is returned directly when that check is true.
        /// </summary>
        public static IMaterial Wrap(RubyValue value)
        {
            if (RubyValue.AreEqual(value, RubyValue.Nil))
            {
                return null;
            }
            Material.DeletedMaterial deletedMaterial = new Material.DeletedMaterial(value);
            if (deletedMaterial.IsDeleted)
            {
                return deletedMaterial;
            }
            return new Material(value);
        }
        /// <summary>
        /// Returned by Wrap for deleted entities. Every IMaterial member throws
        /// ObjectDisposedException named by this.ToString(), so use after deletion fails at once
        /// without calling into Ruby.
        /// </summary>
        private class DeletedMaterial : RubyEntity.DisposedEntity, IMaterial, IDeletable
        {
            public DeletedMaterial(RubyValue value) : base(value)
            {
            }
            public double Alpha
            {
                get
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                set
                {
                    throw new ObjectDisposedException(this.ToString());
                }
            }
            public SketchupColor Color
            {
                get
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                set
                {
                    throw new ObjectDisposedException(this.ToString());
                }
            }
            public MaterialKind MaterialType
            {
                get
                {
                    throw new ObjectDisposedException(this.ToString());
                }
            }
            public ColorizeMode ColorizeType
            {
                get
                {
                    throw new ObjectDisposedException(this.ToString());
                }
                set
                {
                    throw new ObjectDisposedException(this.ToString());
                }
            }
            public double[] ColorizeDeltas
            {
                get
                {
                    throw new ObjectDisposedException(this.ToString());
                }
            }
            public string Name
            {
                get
                {
                    throw new ObjectDisposedException(this.ToString());
                }
            }
            public string DisplayName
            {
                get
                {
                    throw new ObjectDisposedException(this.ToString());
                }
            }
            public MaterialTexture Texture
            {
                get
                {
                    throw new ObjectDisposedException(this.ToString());
                }
            }
            public bool UsesAlpha
            {
                get
                {
                    throw new ObjectDisposedException(this.ToString());
                }
            }
            public void SetTexture(string filename)
            {
                throw new ObjectDisposedException(this.ToString());
            }
        }
        [Serializable]
        private sealed class DeltaFunctions
        {
            public static Func<RubyValue, double> DeltaSelector;
            public static readonly Material.DeltaFunctions Instance = new Material.DeltaFunctions();
            public DeltaFunctions()
            {
            }
            internal double ToDouble(RubyValue value)
            {
                return (double)value;
            }
        }
    }
}
