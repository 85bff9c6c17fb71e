/*
 * Bridges .NET objects and an embedded Ruby interpreter in both directions. The two static binding
 * classes, in their static constructors, define a Ruby class under a module looked up by constant,
 * register an allocator, and register native methods. Each native method unwraps `self` to the
 * held .NET object, forwards the call, and returns nil. The entity wrappers keep a RubyValue
 * through their base class and turn every property or method into a live `RubyApi.CallMethod` call
 * whose result is cast to a .NET type. Static constructors run on first use of their type, so
 * `RubyApi.Interpreter` must already be usable at that point.
 */
using System;
using System.Linq;
using GlmSharp;


namespace RubyBindings
{
    /// <summary>
    /// Lets Ruby code drive an IPageStore: Ruby calls on instances of the defined class reach the
    /// store through `RubyWrapper&lt;IPageStore&gt;.Unwrap(self)`.
    /// </summary>
    internal static class PageCacheBinding
    {
        /// <summary>
        /// Set once by the static constructor; WrapPageStore pairs every store with this class.
        /// </summary>
        private static readonly RubyValue rubyClass;

        /// <summary>
        /// Resolves the parent module and API module from Object, takes the superclass from the API
        /// module, then defines the class. The superclass must be resolved before
        /// `rb_define_class_under` because it is passed in.
        /// </summary>
        static PageCacheBinding()
        {
            RubyValue parentModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
            RubyValue apiModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
            RubyValue superClass = RubyApi.Interpreter.rb_const_get(apiModule, (RubyId)StringTable.GetString(561));
            rubyClass = RubyApi.Interpreter.rb_define_class_under(parentModule, StringTable.GetString(561), superClass);
            // The allocator lets Ruby create instances that carry an IPageStore slot.
            RubyApi.CreateNativeFunc(RubyApi.Interpreter, rubyClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<IPageStore>.Allocate));
            // This method ignores `self` and answers false for every instance.
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(584), new RubyApi.NativeFuncOneArg(ReturnFalse));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(649), new RubyApi.NativeFuncTwoArgs(AddPage));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(680), new RubyApi.NativeFuncTwoArgs(RemovePage));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(701), new RubyApi.NativeFuncTwoArgs(UpdatePage));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(724), new RubyApi.NativeFuncOneArg(ClearPages));
        }

        /// <summary>
        /// Produces a Ruby object of `rubyClass` holding `pageStore`, which is the object later
        /// passed back as `self` to the native methods below.
        /// </summary>
        public static RubyValue WrapPageStore(IPageStore pageStore)
        {
            return RubyWrapper<IPageStore>.Unwrap(pageStore, rubyClass);
        }

        private static RubyValue AddPage(RubyValue self, RubyValue argument)
        {
            // A new Model is built around the Ruby argument on each call. Returning nil means the
            // Ruby caller gets no value back.
            RubyWrapper<IPageStore>.Unwrap(self).AddPage((IBlockArgument)new Model(argument));
            return RubyValue.Nil;
        }

        private static RubyValue RemovePage(RubyValue self, RubyValue argument)
        {
            RubyWrapper<IPageStore>.Unwrap(self).RemovePage((IBlockArgument)new Model(argument));
            return RubyValue.Nil;
        }

        private static RubyValue UpdatePage(RubyValue self, RubyValue argument)
        {
            RubyWrapper<IPageStore>.Unwrap(self).UpdatePage((IBlockArgument)new Model(argument));
            return RubyValue.Nil;
        }

        /// <summary>
        /// Takes only `self`, which is why it is registered with NativeFuncOneArg.
        /// </summary>
        private static RubyValue ClearPages(RubyValue self)
        {
            RubyWrapper<IPageStore>.Unwrap(self).ClearPages();
            return RubyValue.Nil;
        }

        private static RubyValue ReturnFalse(RubyValue self)
        {
            return RubyValue.False;
        }
    }


    /// <summary>
    /// Every read, write, key listing and delete is a separate Ruby call on the wrapped object, so
    /// nothing is cached on the .NET side.
    /// </summary>
    internal class StringMap : RubyEntity, IAttributeDictionary, IDeletable
    {
        public StringMap(RubyValue value) : base(value)
        {
        }

        public string this[string key]
        {
            get
            {
                // The key is converted to a RubyValue, and the result is cast directly to string,
                // so the Ruby method's return value must be convertible.
                return (string)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(737), (RubyValue)key);
            }
            set
            {
                RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(742), (RubyValue)key, (RubyValue)value);
            }
        }

        public string[] GetKeys()
        {
            // The Ruby result is cast to an array, and each element is converted to a new string
            // array of the same length. An empty Ruby array yields an empty .NET array.
            var rValues = (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(749));
            var rub = new string[rValues.Length];
            for (int i = 0; i < rValues.Length;i++)
                rub[i] = (string) rValues[i];
            return rub;
        }


        public void DeleteKey(string key)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(758), (RubyValue)key);
        }


        public override string ToString()
        {
            // Expects an array of two-element pairs, and each pair is formatted from its elements
            // 0 and 1.
            var pm = (RubyValue[])RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(779));
            var builder = new System.Text.StringBuilder().Append(base.ToString());
            // Drops the last character of the base text so that the pair listing goes inside it
            // before the closing text. This assumes the base text is non-empty.
            builder.Remove(builder.Length - 1, 1);
            builder.Append(StringTable.GetString(788)).Append(string.Join(StringTable.GetString(793), pm.Select(z => string.Format(StringTable.GetString(7853), ((RubyValue[])z)[0], ((RubyValue[])z)[1])))).Append(StringTable.GetString(798));
            return builder.ToString();
        }

    }


    internal class BillboardSettings : RubyEntity, IBehavior, IDeletable
    {
        /// <summary>
        /// Only these two getter ids are resolved once; the other ids are looked up on each access.
        /// </summary>
        private static readonly RubyId AlwaysFaceCameraMethod = (RubyId)StringTable.GetString(900);
        private static readonly RubyId ShadowsFaceSunMethod = (RubyId)StringTable.GetString(939);

        public BillboardSettings(RubyValue value) : base(value)
        {
        }

        public bool AlwaysFaceCamera
        {
            get
            {
                return (bool)RubyApi.CallMethod(RubyApi.Interpreter, Value, AlwaysFaceCameraMethod);
            }
            set
            {
                // The setter calls a different Ruby method from the getter.
                RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(803), (RubyValue)value);
            }
        }


        public bool ShadowsFaceSun
        {
            get
            {
                return (bool)RubyApi.CallMethod(RubyApi.Interpreter, Value, ShadowsFaceSunMethod);
            }
        }


        public ScaleMaskFlags NoScaleMask
        {
            get
            {
                // Ruby integers arrive as long, are narrowed to int, and are then reinterpreted as
                // the flags enum.
                return (ScaleMaskFlags)(int)(long)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(842));
            }
            set
            {
                // Mirrors the getter by sending the enum as an int.
                RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(871), (RubyValue)(int)value);
            }
        }
    }


    internal class TransformWrapper : ILayerBase, DvecHandle
    {

        public TransformWrapper(RubyValue value) : base(value)
        {
        }

        public double Scale
        {
            get
            {
                return (double)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(974));
            }
        }

        public double Weight
        {
            get
            {
                return (double)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(999));
            }
            set
            {
                RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1006), (RubyValue)value);
            }
        }

        public bool IsVisible
        {
            get
            {
                return (bool)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1015));
            }
        }

        public dvec3 Position
        {
            get
            {
                // The Ruby point or vector result is converted into a dvec3 by VectorConverter.
                return VectorConverter.FromRubyVector(RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1044)));
            }
        }

        public dvec3 Direction
        {
            get
            {
                return VectorConverter.FromRubyVector(RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1051)));
            }
        }
        


        /// <summary>
        /// All three axes go in a single Ruby call, in x, y, z argument order.
        /// </summary>
        public void SetAxes(vec3 xAxis, vec3 yAxis, vec3 zAxis)
        {
            RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1070),
                VectorConverter.ToRubyVector(xAxis),
                Vec3Converter.ToRubyVector(yAxis),
                Vec3Converter.ToRubyVector(zAxis));
        }
    }


    internal class ColorWrapper : ILayerBase, SketchupColor
    {
        private static readonly RubyValue rubyClass;

        static ColorWrapper()
        {
            // Looked up under the same API module as the binding classes; it is the receiver for
            // ToRubyColor.
            rubyClass = RubyApi.Interpreter.rb_const_get(RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544)), (RubyId)StringTable.GetString(1115));
        }

        public ColorWrapper(RubyValue value) : base(value)
        {
        }

        /// <summary>
        /// Channels come back as long and are narrowed to byte. Under the default unchecked
        /// context, 300 would wrap to 44.
        /// </summary>
        public byte Alpha => (byte)(int)(long)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1077));

        public byte Red => (byte)(int)(long)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1088));

        public byte Green => (byte)(int)(long)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1095));

        public byte Blue => (byte)(int)(long)RubyApi.CallMethod(RubyApi.Interpreter, Value, (RubyId)StringTable.GetString(1106));

        /// <summary>
        /// Widens each channel to int and passes them in red, green, blue, alpha order, with alpha
        /// last.
        /// </summary>
        public static RubyValue ToRubyColor(SketchupColor color) => RubyApi.CallMethod(RubyApi.Interpreter, rubyClass, (RubyId)StringTable.GetString(245), (RubyValue)(int)color.Red, (RubyValue)(int)color.Green, (RubyValue)(int)color.Blue, (RubyValue)(int)color.Alpha);
    }


    /// <summary>
    /// Lets Ruby code notify a .NET ChangeListener through one variadic native method.
    /// </summary>
    internal static class ColorBinding
    {
        private static readonly RubyValue rubyClass;

        /// <summary>
        /// Follows the same lookup-then-define order as PageCacheBinding, but its allocator holds a
        /// ChangeListener.
        /// </summary>
        static ColorBinding()
        {
            RubyValue parentModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(529));
            RubyValue apiModule = RubyApi.Interpreter.rb_const_get(RubyApi.Object, (RubyId)StringTable.GetString(544));
            RubyValue superClass = RubyApi.Interpreter.rb_const_get(apiModule, (RubyId)StringTable.GetString(561));
            rubyClass = RubyApi.Interpreter.rb_define_class_under(parentModule, StringTable.GetString(561), superClass);
            RubyApi.CreateNativeFunc(RubyApi.Interpreter, rubyClass, new RubyApi.NativeFuncNoArgs(RubyWrapper<ChangeListener>.Allocate));
            RubyApi.DefineMethod(RubyApi.Interpreter, rubyClass, StringTable.GetString(1126), new RubyApi.NativeFuncVarArgs(OnChanged));
        }

        /// <summary>
        /// `argc` is not checked. The method reads argv[0] as an integer id, argv[1] as a string
        /// and argv[2] as a wrapped definition, so fewer than three arguments throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static RubyValue OnChanged(int argc, RubyValue[] argv, RubyValue self)
        {
            RubyWrapper<ChangeListener>.Unwrap(self).OnChanged(new EntityId((int)(long)argv[0]), (string)argv[1], (FaceDefinition)new ComponentDefinition(argv[2]));
            return RubyValue.Nil;
        }

        /// <summary>
        /// Returns the Ruby object that Ruby callers use to reach `listener` through OnChanged.
        /// </summary>
        public static RubyValue WrapColorRegistry(ChangeListener listener)
        {
            return RubyWrapper<ChangeListener>.Unwrap(listener, rubyClass);
        }
    }
}
