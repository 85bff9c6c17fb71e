/*
 * Wraps one tagged 64-bit Ruby VALUE word and converts between it and CLR values. Immediates are
 * recognised from the low bits alone: fixnums, flonums, symbols, and the four special constants
 * true, false, nil and undef. Any other word is treated as a pointer to a native object header,
 * and its type tag or class is read through NativeStructBase. ToString, GetValueType and
 * GetRubyClass test the masks in the same order, because false and nil have zero low bits, just
 * like a heap pointer, and are told apart only afterwards by exact comparison. Conversions that
 * need the interpreter call into RubyInterop2.Api.
 */
using System;
using System.Globalization;
using System.Text;

namespace RubyInterop {
    public struct RubyValue : IEquatable<RubyValue> {
        /// <summary>
        /// A set low bit marks a fixnum, low two bits equal to FlonumFlag mark a flonum, and a low
        /// byte equal to SymbolFlag marks a static symbol; the four Q constants are exact words,
        /// and false (0) and nil (8) have no bits inside SpecialMask set.
        /// </summary>
        private const long QFalse = 0;
        private const long QTrue = 20;
        private const long QNil = 8;
        private const long QUndef = 52;
        private const long SpecialMask = 7;
        private const long FixnumFlag = 1;
        private const long FlonumMask = 3;
        private const long FlonumFlag = 2;
        private const long SymbolFlag = 12;
        private const int SpecialShift = 8;
        private const long SymbolMask = 0xff;

        /// <summary>
        /// This is the whole state, so equality, hashing and every type test work on this word, and
        /// two RubyValues are equal only when they hold the same immediate or point at the same
        /// native object.
        /// </summary>
        private readonly long rawValue;

        public RubyValue(long value) {
            rawValue = value;
        }

        private static readonly RubyValue falseValue = new RubyValue(QFalse);
        private static readonly RubyValue trueValue = new RubyValue(QTrue);
        private static readonly RubyValue nilValue = new RubyValue(QNil);
        private static readonly RubyValue undefinedValue = new RubyValue(QUndef);

        public long Value {
            get {
                return rawValue;
            }
        }

        /// <summary>
        /// Meaningful only when the word is not an immediate; the heap branches below pass it to
        /// NativeStructBase, NativeStringObject and RubyArray.
        /// </summary>
        internal IntPtr Pointer {
            get {
                return (new IntPtr(Value));
            }
        }

        public static RubyValue False {
            get {
                return falseValue;
            }
        }

        public static RubyValue True {
            get {
                return trueValue;
            }
        }

        public static RubyValue Nil {
            get {
                return nilValue;
            }
        }

        public static RubyValue Undefined {
            get {
                return undefinedValue;
            }
        }

        public bool Equals(RubyValue other) {
            return Value == other.Value;
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (obj is RubyValue) {
                var b = (RubyValue)obj;
                return Equals(b);
            }

            return false;
        }

        public override int GetHashCode() {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Values of the type field in a native object header; ObjectFlags.TypeMask (0x1F) selects
        /// the low five bits where they sit.
        /// </summary>
        internal enum TypeTag {
            None = 0x00,
            Object = 0x01,
            Class = 0x02,
            Module = 0x03,
            Float = 0x04,
            String = 0x05,
            Regexp = 0x06,
            Array = 0x07,
            Hash = 0x08,
            Struct = 0x09,
            Bignum = 0x0a,
            File = 0x0b,
            Data = 0x0c,
            Match = 0x0d,
            Complex = 0x0e,
            Rational = 0x0f,
            Nil2 = 0x11,
            True2 = 0x12,
            False2 = 0x13,
            Symbol = 0x14,
            Fixnum = 0x15,
            Undef = 0x1b,
            Imemo = 0x1c,
            Node = 0x1d,
            Iclass = 0x1e
        }

        [Flags]
        internal enum ObjectFlags : long {
            TypeMask = 0x1F,
            ExtendedIvars = 0x2000,
            Finalizer = 0x4000,
            Shared = 0x8000,
            Exivar = 0x10000,
            Embedded = 0x20000,
            Flagged = 0x40000
        }

        public static bool operator ==(RubyValue left, RubyValue right) {
            return left.Equals(right);
        }

        public static bool operator !=(RubyValue left, RubyValue right) {
            return !left.Equals(right);
        }

        public override string ToString() {
            // True (20) and undef (52) both have bit 2 set and enter this branch; 52 & 0xFF is 52,
            // not 12, so undef is not taken for a symbol.
            if ((Value & SpecialMask) != 0) {
                if ((Value & FixnumFlag) != 0) {
                    return ((long)this).ToString(CultureInfo.InvariantCulture);
                } else if ((Value & FlonumMask) != 0) {
                    var d = (double)(double)this;
                    return d.ToString(CultureInfo.InvariantCulture);
                } else if (this == True) {
                    return StringTable.ReadEmbeddedString(298);
                } else if ((Value & SymbolMask) == SymbolFlag) {
                    return (string)RubyInterop2.CallMethod(
                    	RubyInterop2.Api,
                        this,
                        (Symbol)StringTable.ReadEmbeddedString(307));
                } else if (this == Undefined) {
                    return StringTable.ReadEmbeddedString(322);
                }
            } 
            
            // Reached for false, nil and heap pointers, which all have the three low bits clear.
            if (this == Nil) {
                return StringTable.ReadEmbeddedString(341);
            } else if (this == False) {
                return StringTable.ReadEmbeddedString(348);
            }

            // For heap objects, classes and modules print through Inspect, strings return their
            // contents, and anything else is formatted from its class's Inspect output and the raw
            // word.
            var al = new NativeStructBase(Pointer);
            switch (al.TypeTag) {
                case TypeTag.Class:
                case TypeTag.Module:
                    return Inspect(); 
                case TypeTag.String:
                    return (string)this;
                default:
                    return string.Format(StringTable.ReadEmbeddedString(359), GetRubyClass().Inspect(), Value);
            }
        }

        public static explicit operator RubyValue(bool v) {
            return v ? True : False;
        }

        /// <summary>
        /// Calls a Ruby method by name through the interpreter, so Ruby must be running, and the
        /// result goes through the string cast, which throws for a non-String result other than
        /// nil.
        /// </summary>
        public string Inspect() {
            return (string)RubyInterop2.CallMethod(
                RubyInterop2.Api,
                this,
                (Symbol)StringTable.ReadEmbeddedString(392));
        }

        /// <summary>
        /// Uses the same decision order as ToString, so false and nil map to False2 and Nil2
        /// instead of being read as pointers.
        /// </summary>
        internal TypeTag GetValueType() {
            if ((Value & SpecialMask) != 0) {
                if ((Value & FixnumFlag) != 0) {
                    return TypeTag.Fixnum;
                } else if ((Value & FlonumMask) != 0) {
                    return TypeTag.Float;
                } else if (this == True) {
                    return TypeTag.True2;
                } else if ((Value & SymbolMask) == SymbolFlag) {
                    return TypeTag.Symbol;
                } else if (this == Undefined) {
                    return TypeTag.Undef;
                }
            }

            if (this == Nil) {
                return TypeTag.Nil2;
            } else if (this == False) {
                return TypeTag.False2;
            }

            var p = new NativeStructBase(Pointer);
            return p.TypeTag;
        }

        /// <summary>
        /// Undef has no class and throws, while heap objects report the Klass field of their
        /// header.
        /// </summary>
        public RubyValue GetRubyClass() {
            if ((Value & SpecialMask) != 0) {
                if ((Value & FixnumFlag) != 0) {
                    return RubyInterop2.Fixnum;
                } else if ((Value & FlonumMask) != 0) {
                    return RubyInterop2.Float;
                } else if (this == True) {
                    return RubyInterop2.TrueClass;
                } else if ((Value & SymbolMask) == SymbolFlag) {
                    return RubyInterop2.Symbol;
                } else if (this == Undefined) {
                    throw new Exception(StringTable.ReadEmbeddedString(401));
                }
            }

            if (this == Nil) {
                return RubyInterop2.NilClass;
            } else if (this == False) {
                return RubyInterop2.FalseClass;
            }

            var q = new NativeStructBase(Pointer);
            return q.Klass;
        }

        public static explicit operator RubyValue(int value) {
            // Every int fits the fixnum range, so no bits are lost: 5 becomes (5 << 1) + 1 = 11,
            // and -3 becomes -5.
            return new RubyValue((((long)value << 1) + 1));
        }

        public static explicit operator RubyValue(long value) {
            // Fixnums carry 63 bits, so the range is -2^62 to 2^62 - 1, and anything outside it is
            // boxed as a Ruby bignum.
            const long FixnumMin = -4611686018427387904;
            const long FixnumMax = 4611686018427387903;

            if (FixnumMax >= value && value >= FixnumMin) {
                return new RubyValue((value << 1) + 1);
            }

            return RubyInterop2.Api.rb_int2big(value);
        }

        public static explicit operator RubyValue(double value) {
            return RubyInterop2.Api.rb_float_new_in_heap(value);
        }

        /// <summary>
        /// With the interpreter available, Ruby builds the symbol; the fallback builds the
        /// static-symbol word directly, e.g. id 5 gives (5 &lt;&lt; 8) | 12 = 1292.
        /// </summary>
        public static explicit operator RubyValue(Symbol id) {
            try {
                return RubyInterop2.Api.rb_id2sym(id);
            } catch (NullReferenceException) {
                // Ruby not running
                return new RubyValue(((long)id.Value << SpecialShift) | SymbolFlag);
            }
        }

        /// <summary>
        /// Only true and false convert, while nil and every other value throw, so Ruby truthiness
        /// is not applied.
        /// </summary>
        public static explicit operator bool(RubyValue value) {
            if (value == True) {
                return true;
            } else if (value == False) {
                return false;
            }

            throw new InvalidCastException();
        }

        /// <summary>
        /// The UTF-8 bytes become a new Ruby string that is then tagged with the UTF-8 encoding
        /// index, so Ruby reads the content as UTF-8; null maps to nil.
        /// </summary>
        public static explicit operator RubyValue(string v) {
            if (v == null) {
                return Nil;
            }

            var bytes = Encoding.UTF8.GetBytes(v);
            var str = RubyInterop2.Api.rb_str_new(bytes, bytes.Length);
            var encIndex = RubyInterop2.Api.rb_utf8_encindex();
            RubyInterop2.Api.rb_enc_associate_index(str, encIndex);
            return str;
        }

        /// <summary>
        /// Nil becomes null, any non-String type throws InvalidCastException, and string contents
        /// are read from native memory.
        /// </summary>
        public static explicit operator string(RubyValue value) {
            if (value == Nil) {
                return null;
            }
            if (value.GetValueType() != TypeTag.String) {
                throw new InvalidCastException();
            }

            return new NativeStringObject(value.Pointer).ReadString();
        }

        /// <summary>
        /// The arithmetic right shift undoes the tagging and keeps the sign, so 11 &gt;&gt; 1 = 5
        /// and -5 &gt;&gt; 1 = -3; bignums, floats and other numerics go to rb_num2long.
        /// </summary>
        public static explicit operator long(RubyValue value) {
            if ((value.Value & FixnumFlag) != 0) {
                return value.Value >> 1;
            }

            return RubyInterop2.Api.rb_num2long(value);
        }

        public static explicit operator ulong(RubyValue value) {
            return (ulong)(long)value;
        }

        /// <summary>
        /// Called only with a count of 3, from the flonum decoding below.
        /// </summary>
        private static ulong RotateRight(ulong bits, int count) {
            return (bits >> count) | (bits << (64 - count));
        }

        /// <summary>
        /// A flonum is decoded by restoring its low two bits as 2 minus the top bit and then
        /// rotating right by 3; for example, 0xFF80000000000002 has top bit 1, so bits becomes
        /// 0xFF80000000000001, and rotating gives 0x3FF0000000000000, which is 1.0.
        /// </summary>
        public static explicit operator double(RubyValue value) {
            const ulong FlonumOffset = 2;

            if ((value.Value & FlonumMask) == FlonumFlag) {
                // The word 0x8000000000000002 is handled separately and gives 0.0.
                if (value.Value == -9223372036854775806) {
                    return 0.0;
                }
                var signBit = (ulong)value.Value >> 63;
                ulong bits = (FlonumOffset - signBit) | ((ulong)value.Value & unchecked((ulong)~FlonumMask));
                return BitConverter.Int64BitsToDouble((long)RotateRight(bits, 3));
            }

            return RubyInterop2.Api.rb_num2dbl(value);
        }

        /// <summary>
        /// Only Array heap objects convert, so immediates, nil and other heap types throw
        /// InvalidCastException.
        /// </summary>
        public static explicit operator RubyValue[](RubyValue value) {
            if (value.GetValueType() != TypeTag.Array) {
                throw new InvalidCastException();
            }

            return new RubyArray(value.Pointer).GetElements();
        }

        /// <summary>
        /// Maps fixnums to long, floats to double, booleans and nil to their .NET forms, and
        /// strings and arrays through the explicit casts; symbols throw NotSupportedException, and
        /// any other heap type throws NotImplementedException naming its tag.
        /// </summary>
        public static object ToNativeObject(RubyValue value) {
            if ((value.Value & SpecialMask) != 0) {
                if ((value.Value & FixnumFlag) != 0) {
                    return value.Value >> 1;
                } else if ((value.Value & FlonumMask) != 0) {
                    // Flonums are converted by rb_num2dbl here, so this branch needs the
                    // interpreter, whereas the explicit double cast decodes them in process.
                    return RubyInterop2.Api.rb_num2dbl(value);
                } else if (value == True) {
                    return true;
                } else if (value == Undefined) {
                    throw new Exception(StringTable.ReadEmbeddedString(401));
                } else if ((value.Value & SymbolMask) == SymbolFlag) {
                    throw new NotSupportedException("Symbols not supported in CLR");
                }
            }

            if (value == Nil) {
                return null;
            } else if (value == False) {
                return false;
            }

            // The object header is copied out with Marshal.PtrToStructure, and only the String and
            // Array tags convert.
            var b = System.Runtime.InteropServices.Marshal.PtrToStructure<NativeStructBase>(value.Pointer);
            switch (b.TypeTag) {
                case TypeTag.String:
                    return (string)value;
                case TypeTag.Array:
                    return (RubyValue[])value;
            }

            throw new NotImplementedException(StringTable.ReadEmbeddedString(420) + b.TypeTag);
        }
    }
}
