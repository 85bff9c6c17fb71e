using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Eltador.Ruby
{
    /// <summary>
    /// This struct represents a C# marshaling equivalent of Ruby's <c>VALUE</c> type.
    /// </summary>
    public struct RubyValue : IEquatable<RubyValue>
    {        
        internal enum ValueType
        {
            /// <summary>
            /// Codes 0x00 through 0x0f are heap object types, taken from the TYPE_MASK bits of the
            /// flags. Codes from 0x11 up also name immediate values.
            /// </summary>
            NONE    =0x00,
            OBJECT  =0x01,
            CLASS   =0x02,
            MODULE  =0x03,
            FLOAT   =0x04,
            STRING  =0x05,
            REGEXP  =0x06,
            ARRAY   =0x07,
            HASH    =0x08,
            STRUCT  =0x09,
            BIGNUM  =0x0a,
            FILE    =0x0b,
            DATA    =0x0c,
            MATCH   =0x0d,
            COMPLEX =0x0e,
            RATIONAL=0x0f,
                        
            NIL     =0x11,
            TRUE    =0x12,
            FALSE   =0x13,
            SYMBOL  =0x14,
            FIXNUM  =0x15,
            UNDEF   =0x1b,

            NODE    =0x1c,
            ICLASS  =0x1d,
            ZOMBIE  =0x1e,
        }

        [Flags]
        internal enum Flags : long
        {
            /// <summary>
            /// The low five bits of an object's flags hold its ValueType.
            /// </summary>
            TYPE_MASK      = 0x1f,
            USER1          = 1 << 13,
            USER2          = 1 << 14,
            USER3          = 1 << 15,
            USER4          = 1 << 16,
            USER5          = 1 << 17,
            USER6          = 1 << 18,
        }

        private const long RUBY_Qfalse          =0;
        /// <summary>
        /// These are the special constants that mark false, true, nil and undef in the value word.
        /// They are checked by exact equality, so they must match the bits the runtime uses.
        /// </summary>
        private const long RUBY_Qtrue           =20;
        private const long RUBY_Qnil            =8;
        private const long RUBY_Qundef          =52;
        
        private const long IMMEDIATE_MASK       =0x07;
        private const long FIXNUM_FLAG          =0x01;
        private const long FLONUM_MASK          =0x03;
        private const long FLONUM_FLAG          =0x02;
        private const long SYMBOL_FLAG          =12;

        private const int RUBY_SPECIAL_SHIFT	=8;
        private const long SYMBOL_MASK          =0xff;

        /// <summary>
        /// The native Ruby <c>VALUE</c> represented as an <c>Int64</c>.
        /// </summary>
        /// <param name="value">The Ruby <c>VALUE</c></param>
        public RubyValue(long value)
        {
            Value = value;
        }

        /// <summary>
        /// The native Ruby <c>VALUE</c> represented as an <c>Int64</c>
        /// </summary>
        public long Value { get; }

        internal IntPtr IntPtr => new IntPtr(Value);

        /// <summary>
        /// Whether the supplied <c>RubyValue</c> equals to the current <c>RubyValue</c>
        /// </summary>
        /// <param name="other">The <c>RubyValue</c> to compare</param>
        /// <returns>Whether the two values are the same or not</returns>
        public bool Equals(RubyValue other)
        {
            return Value == other.Value;
        }

        /// <summary>
        /// Whether the supplied <c>Object</c> equals to the current <c>RubyValue</c>
        /// </summary>
        /// <param name="obj">The <c>object</c> to compare</param>
        /// <returns>Whether the supplied object is equal to the curren t<c>RubyValue</c></returns>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (obj is RubyValue) { return Equals((RubyValue)obj); }
            return false;
        }

        /// <summary>
        /// Returns the hash calculated that represents <c>RubyValue</c>
        /// </summary>
        /// <returns>Hash code of the <c>RubyValue</c></returns>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Whether the two <c>RubyValue</c>s are equal
        /// </summary>
        /// <param name="left">The first value</param>
        /// <param name="right">The value to compare against</param>
        /// <returns>Whether the <c>RubyValue</c>s are equal</returns>
        public static bool operator ==(RubyValue left, RubyValue right) { return left.Equals(right); }
        
        /// <summary>
        /// Whether the two <c>RubyValue</c>s are different
        /// </summary>
        /// <param name="left">The first value</param>
        /// <param name="right">The value to compare against</param>
        /// <returns>Whether the <c>RubyValue</c>s are different</returns>
        public static bool operator !=(RubyValue left, RubyValue right) { return !left.Equals(right); }

        /// <summary>
        /// Text representation of this value
        /// </summary>
        /// <returns>A string representation of the underlying Ruby value</returns>
        public override string ToString()
        {
            // Immediates are tested in this order because the flags overlap: fixnums have bit 0
            // set, so the flonum test only sees values whose bit 0 is clear. True and symbols are
            // then told apart by exact value and by the low byte.
            if ((Value & IMMEDIATE_MASK) != 0)
            {
                if ((Value & FIXNUM_FLAG) != 0) { return ((long)this).ToString(CultureInfo.InvariantCulture); }
                else if ((Value & FLONUM_MASK) != 0) { return ((double)this).ToString(CultureInfo.InvariantCulture); }
                else if (this == True) { return "true"; }
                else if ((Value & SYMBOL_MASK) == SYMBOL_FLAG) { return (string)RubyApi.rb_funcallv(RubyApi.Do, this, (RubyId)"inspect");}
                else if (this == Undefined) { return "undefined"; }
            }
            // Nil and False have all three immediate bits clear, so they are checked here before
            // the value is treated as a heap pointer.
            if (this == Nil) { return "nil"; }
            if (this == False) { return "false"; }

            // From here on, Value is read as the address of an object header, so only heap objects
            // may reach this line.
            var p = new RBasic(IntPtr);
            switch(p.BuiltinType)
            {
                case ValueType.CLASS:
                case ValueType.MODULE:
                    return GetName();

                case ValueType.STRING:
                    return (string)this;

                default:
                    // The address is printed in lowercase hex padded to 14 digits, following the
                    // object's class name.
                    return string.Format("#<{0}:0x{1:x14}>", GetRubyClass().GetName(), Value);
            }
        }        

        /// <summary>
        /// Converts a Standard C# <c>bool</c> into a <c>RubyValue</c>.
        /// This is an <c>implicit</c> conversion
        /// </summary>
        /// <param name="v">The <c>bool</c> to conver</param>
        /// <returns>The Ruby equivalent of a <c>RubyValue</c></returns>
        public static implicit operator RubyValue(bool v)
        {
            return v ? True : False;
        }

        /// <summary>
        /// Gets the name for this Ruby value
        /// </summary>
        /// <returns>The name or <c>null</c></returns>
        public string GetName() => (string)RubyApi.rb_funcallv(RubyApi.Do, this, (RubyId)"name");

        /// <summary>
        /// This follows the same order of tests as ToString, so both agree on how a value is
        /// classified.
        /// </summary>
        internal ValueType GetBuiltinType()
        {
            if ((Value & IMMEDIATE_MASK) != 0)
            {
                if ((Value & FIXNUM_FLAG) != 0) { return ValueType.FIXNUM; }
                else if ((Value & FLONUM_MASK) != 0) { return ValueType.FLOAT; }
                else if (this == True) { return ValueType.TRUE; }
                else if ((Value & SYMBOL_MASK) == SYMBOL_FLAG) { return ValueType.SYMBOL; }
                else if (this == Undefined) { return ValueType.UNDEF; }
            }
            if (this == Nil) { return ValueType.NIL; }
            if (this == False) { return ValueType.FALSE; }
            var p = new RBasic(IntPtr);
            // For heap values, the type comes from the TYPE_MASK bits of the object's flags.
            return p.BuiltinType;
        }

        /// <summary>
        /// Gets the Ruby type or class for this specified value.
        /// Throws an exception for <c>RubyValue.Undefined</c>
        /// </summary>
        /// <returns>The ruby class or type of this value</returns>
        /// <exception cref="Exception"><c>Exception</c> caused by <c>RubyValue.Undefined</c></exception>
        public RubyValue GetRubyClass()
        {
            if ((Value & IMMEDIATE_MASK) != 0)
            {
                if ((Value & FIXNUM_FLAG) != 0) { return RubyApi.Fixnum; }
                else if ((Value & FLONUM_MASK) != 0) { return RubyApi.Float; }
                else if (this == True) { return RubyApi.TrueClass; }
                else if ((Value & SYMBOL_MASK) == SYMBOL_FLAG) { return RubyApi.Symbol; }
                else if (this == Undefined) { throw new Exception("Undefined"); }
            }
            if (this == Nil) { return RubyApi.NilClass; }
            if (this == False) { return RubyApi.FalseClass; }
            var p = new RBasic(IntPtr);
            return p.Klass;
        }

        /// <summary>
        /// Converts a <c>int</c> into a <c>RubyValue</c>.
        /// This is an <c>implicit</c> conversion
        /// </summary>
        /// <param name="value">The <c>int</c> to convert</param>
        /// <returns>The Ruby <c>Fixnum</c></returns>
        public static implicit operator RubyValue(int value)
        {
            // Every int fits in the fixnum range after widening to long, so no bignum path is
            // needed here. For example, 3 becomes 7.
            return new RubyValue(((long)value << 1) + FIXNUM_FLAG);
        }

        /// <summary>
        /// Converts a <c>long</c> into a <c>RubyValue</c>.
        /// This is an <c>implicit</c> conversion
        /// </summary>
        /// <param name="value">The <c>long</c> to convert</param>
        /// <returns>The Ruby <c>Fixnum</c> or <c>Bignum</c></returns>
        public static implicit operator RubyValue(long value)
        {
            const long half = Int64.MaxValue >> 1;
            // A fixnum keeps one bit for the tag, so only values between ~half and half survive
            // the shift by one. Anything outside that range is handed to rb_int2big.
            if (value <= half && value >= ~half)
            {
                // Tagging shifts left and sets bit 0: 5 becomes 11 and -1 becomes -1.
                return new RubyValue((value << 1) + FIXNUM_FLAG);
            }

            return RubyApi.Do.rb_int2big(value);            
        }

        /// <summary>
        /// Converts a <c>double</c> into a <c>RubyValue</c>.
        /// This is an <c>implicit</c> conversion
        /// </summary>
        /// <param name="value">The <c>double</c> to convert</param>
        /// <returns>The Ruby <c>Double</c></returns>
        public static implicit operator RubyValue(double value)
        {
            return RubyApi.Do.rb_float_new_in_heap(value);
        }

        /// <summary>
        /// Converts a <c>RubyId</c> into a <c>RubyValue</c>.
        /// This is an <c>explicit</c> conversion
        /// </summary>
        /// <param name="id">The <c>RubyId</c> to convert</param>
        /// <returns>The Ruby <c>Symbol</c></returns>
        public static explicit operator RubyValue(RubyId id)
        {
            try
            {
                return RubyApi.Do.rb_id2sym(id);
            }
            catch (NullReferenceException)
            {
                // Ruby does not expose a C API to create a symbol without
                // the interning process, so the symbol is constructed
                // directly from the bits of the id.
                return new RubyValue((((long)id.Value) << RUBY_SPECIAL_SHIFT) | SYMBOL_FLAG);
            }
        }


        /// <summary>
        /// Converts a <c>RubyValue</c> into a C# <c>bool</c>.
        /// This is an <c>implicit</c> conversion
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <exception cref="InvalidCastException">The supplied <c>value</c> cannot be converted</exception>
        /// <returns>The C# native <c>bool</c></returns>
        public static implicit operator bool(RubyValue value)
        {
            if (value == True) { return true; }
            if (value == False) { return false; }
            throw new InvalidCastException();
        }

        /// <summary>
        /// Converts a <c>string</c> into a <c>RubyValue</c>.
        /// This is an <c>implicit</c> conversion
        /// </summary>
        /// <param name="v">Value to convert</param>
        /// <returns>The Ruby <c>String</c> representing the supplied value</returns>
        public static implicit operator RubyValue(string v)
        {
            // A null string maps to nil, and casting nil back to string returns null, so the null
            // survives a round trip.
            if (v == null) { return Nil; }
            // The bytes are tagged as UTF-8 after creation so Ruby does not treat them as binary.
            var bytes = Encoding.UTF8.GetBytes(v);
            var o = RubyApi.Do.rb_str_new(bytes, bytes.Length);
            var idx = RubyApi.Do.rb_utf8_encindex();
            RubyApi.Do.rb_enc_associate_index(o, idx);
            return o;
        }

        /// <summary>
        /// Converts a <c>RubyValue</c> into a <c>string</c>.
        /// This is an <c>implicit</c> conversion
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <exception cref="InvalidCastException">The supplied <c>value</c> cannot be converted into a string</exception>
        /// <returns>The C# native <c>string</c></returns>
        public static implicit operator string(RubyValue value)
        {
            if (value == Nil) { return null; }
            // Anything other than nil or a String throws, including symbols.
            if (value.GetBuiltinType() != ValueType.STRING) { throw new InvalidCastException(); }
            return new RString(value.IntPtr).ExtractString();
        }

        /// <summary>
        /// Extracts the un-to-uf-8 string into a byte array.
        /// </summary>
        /// <exception cref="InvalidCastException">Occurs if the supplied <c>RubyValue</c> is not a string</exception>
        /// <returns>The byte array representing the string</returns>
        public byte[] AsRawByteString()
        {
            // For nil this returns null rather than an empty array.
            if (this == Nil) { return null; }
            if (this.GetBuiltinType() != ValueType.STRING) { throw new InvalidCastException(); }
            return new RString(IntPtr).ExtractRawBytes();
        }

        /// <summary>
        /// Converts a <c>RubyValue</c> into a C# <c>long</c>.
        /// This is an <c>explicit</c> conversion
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <exception cref="InvalidCastException">The supplied <c>value</c> cannot be converted into a <c>long</c></exception>
        /// <returns>The C# native <c>long</c></returns>
        public static explicit operator long(RubyValue value)
        {
            if ((value.Value & FIXNUM_FLAG) != 0)
            {
                // Arithmetic shift drops the tag and keeps the sign: 7 gives 3 and -1 gives -1.
                return value.Value >> 1;
            }
            return RubyApi.Do.rb_num2ll(value);
        }

        /// <summary>
        /// Converts a <c>RubyValue</c> into a C# <c>int</c>.
        /// This is an <c>explicit</c> conversion
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <exception cref="InvalidCastException">The supplied <c>value</c> cannot be converted into a <c>int</c></exception>
        /// <returns>The C# native <c>int</c></returns>
        public static explicit operator int(RubyValue value)
        {
            if ((value.Value & FIXNUM_FLAG) != 0)
            {
                // A fixnum outside the int range throws OverflowException here rather than
                // InvalidCastException.
                return checked((int)(value.Value >> 1));
            }
            return RubyApi.Do.rb_num2long(value);
        }

        /// <summary>
        /// Converts a <c>RubyValue</c> into a C# <c>ulong</c>.
        /// This is an <c>explicit</c> conversion
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <exception cref="InvalidCastException">The supplied <c>value</c> cannot be converted into a <c>ulong</c></exception>
        /// <returns>The C# native <c>ulong</c></returns>
        public static explicit operator ulong(RubyValue value)
        {
            return RubyApi.Do.rb_num2ull(value);
        }

        /// <summary>
        /// Converts a <c>RubyValue</c> into a C# <c>uint</c>.
        /// This is an <c>explicit</c> conversion
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <exception cref="InvalidCastException">The supplied <c>value</c> cannot be converted into a <c>uint</c></exception>
        /// <returns>The C# native <c>uint</c></returns>
        public static explicit operator uint(RubyValue value)
        {
            return RubyApi.Do.rb_num2ulong(value);
        }

        private static ulong RotateRight(ulong value, int count)
        {
            // Here the count must be between 1 and 63; 64 - count shifts past the width otherwise.
            return (value >> count) | (value << (64 - count));
        }

        /// <summary>
        /// Converts a <c>RubyValue</c> into a C# <c>double</c>.
        /// This is an <c>explicit</c> conversion
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <exception cref="InvalidCastException">The supplied <c>value</c> cannot be converted into a <c>double</c></exception>
        /// <returns>The C# native <c>double</c></returns>
        public static explicit operator double(RubyValue value)
        {
            // Flonums carry the tag 0b10 in the low two bits; heap floats and other objects fail
            // this test and go through rb_num2dbl instead.
            if ((value.Value & FLONUM_MASK) == FLONUM_FLAG)
            {
                // This tagged pattern stands for 0.0, which the rotate below cannot rebuild, so it
                // is answered directly.
                if (value.Value == unchecked((long)0x8000000000000002UL))
                {
                    return 0;
                }
                // The sign bit picks the two restored exponent bits: 2 - 0 = 2 when the sign bit
                // is clear, 2 - 1 = 1 when it is set. They replace the tag before rotating right
                // by three.
                ulong signBit = (ulong)value.Value >> 63;
                // Rotating right by three moves the three low bits back to the top, which rebuilds
                // the IEEE-754 bit pattern of the double.
                ulong bits = RotateRight(2 - signBit | (ulong)(value.Value & ~FLONUM_MASK), 3);
#pragma warning disable RS0030
                return BitConverter.Int64BitsToDouble(unchecked((long)bits));
#pragma warning restore RS0030
            }
            
            return RubyApi.Do.rb_num2dbl(value);
        }

        /// <summary>
        /// Converts a <c>RubyValue</c> into a C# array of <c>RubyValue</c>s.
        /// This is an <c>explicit</c> conversion
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <exception cref="InvalidCastException">The supplied <c>value</c> is not an <c>Array</c></exception>
        /// <returns>The elements of the Ruby <c>Array</c></returns>
        public static explicit operator RubyValue[](RubyValue value)
        {
            if (value.GetBuiltinType() != ValueType.ARRAY) { throw new InvalidCastException(); }
            return new RArray(value.IntPtr).ExtractArray();
        }

        /// <summary>
        /// Marshals the <c>RubyValue</c> to a native .NET type
        /// </summary>
        /// <param name="value">Value to be converted</param>
        /// <returns>equivalent</returns>
        /// <exception cref="NotSupportedException">The conversion type is not supported</exception>
        /// <exception cref="Exception">This value is undefined and cannot be marshaled</exception>
        public static object ToNative(RubyValue value)
        {
            if ((value.Value & IMMEDIATE_MASK) != 0)
            {
                if ((value.Value & FIXNUM_FLAG) != 0)
                {
                    // The fixnum comes back boxed as a long, never as an int.
                    return value.Value >> 1;
                }
                if ((value.Value & FLONUM_MASK) != 0)
                {
                    // Flonums here are decoded through the runtime, unlike the inline decoding
                    // done by the double cast.
                    return RubyApi.Do.rb_num2dbl(value);
                }
                if (value == True) { return true; }
                if (value == Undefined) { throw new Exception("Undefined"); }
                
                // Symbols are the only immediates left at this point, because the earlier tests
                // have already handled the others.
                throw new NotSupportedException("Symbols not supported in CLR");
            }
            if (value == Nil) { return null; }
            if (value == False) { return false; }

            // The header is read through an RBasic over the pointer, as in ToString.
            var p = new RBasic(value.IntPtr);
            switch (p.BuiltinType)
            {
                case ValueType.STRING:
                    return (string)value;
                case ValueType.ARRAY:
                    return (RubyValue[])value;
                default:
                    throw new NotSupportedException("Builtin Type: " + p.BuiltinType.ToString());
            }
        }

        /// <summary>
        /// Ruby <c>false</c>
        /// </summary>
        public static RubyValue False { get; } = new RubyValue(RUBY_Qfalse);

        /// <summary>
        /// Ruby <c>true</c>
        /// </summary>
        public static RubyValue True { get; } = new RubyValue(RUBY_Qtrue);

        /// <summary>
        /// Ruby <c>nil</c>
        /// </summary>
        public static RubyValue Nil { get; } = new RubyValue(RUBY_Qnil);

        /// <summary>
        /// Ruby <c>undef</c> instance (or <c>(void *)RUBY_Qundef</c> in C).
        /// This is an internal value used in the object allocation callback.
        /// </summary>
        public static RubyValue Undefined { get; } = new RubyValue(RUBY_Qundef);
    }
}
