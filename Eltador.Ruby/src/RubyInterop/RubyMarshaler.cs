/*
 * Connects .NET objects and Ruby values in both directions. ObjectCache<T> wraps a .NET object in
 * a Ruby data object whose data pointer is a counter-issued integer key, not a real address. Two
 * static dictionaries map that key and the object itself to a shared entry, and the Ruby free
 * callback removes both. RubyDynamicObject exposes a Ruby value to C# dynamic code. Each member
 * call, property get or set, index or conversion first asks the Ruby object, through a method
 * call, whether the target method exists. Arguments are converted with MarshalConvert and results
 * are wrapped in new RubyDynamicObject instances.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;

using VALUE = RubyInterop.RubyValue;
using ID = RubyInterop.Symbol;

namespace RubyInterop
{
    public static class ObjectCache<T>
        where T : class
    {
        // Used to control the lifetime of the returned pointers
        private static int currentAddress;
        /// <summary>
        /// Maps the integer key stored in the Ruby data object back to its entry; Unwrap reads it.
        /// </summary>
        static readonly Dictionary<int, CacheEntry> address2cont = new Dictionary<int, CacheEntry>();
        /// <summary>
        /// Maps each wrapped object to its entry, so equal objects share one Ruby value. Keys
        /// compare by T's equality.
        /// </summary>
        static readonly Dictionary<T, CacheEntry> val2Cont = new Dictionary<T, CacheEntry>();

        public static VALUE Reject(VALUE val)
        {
            // Always throws, whatever value is passed.
            throw new NotSupportedException(StringTable.ReadEmbeddedString(1));
        }

        public static T Unwrap(VALUE val)
        {
            // Reads the integer key stored in the data object and looks it up. A key that was
            // never issued, or was already freed, makes the indexer throw KeyNotFoundException.
            IntPtr ptr = new NativeTargetObject(val.Pointer).ReadTargetPointer();
            return address2cont[ptr.ToInt32()].NativeObject;
        }

        private class CacheEntry
        {
            public T NativeObject { get; set; }
            public VALUE RubyValue { get; set; }
            /// <summary>
            /// Keeping the callback in the entry keeps the delegate reachable for as long as the
            /// entry stays in the dictionaries, which is as long as Ruby can still call it.
            /// </summary>
            public RubyInterop2.VoidCallback FreeFunc { get; set; }
        }

        /// <summary>
        /// Wraps a .Net object in a Ruby data object.
        /// </summary>
        /// <param name="val">Object to wrap.</param>
        /// <param name="klass">Ruby class of the wrapping data object.</param>
        /// <returns>The Ruby value representing the object.</returns>
        public static VALUE Wrap(T val, VALUE klass)
        {
            CacheEntry cont;
            // Wrapping the same object twice returns the first Ruby value rather than allocating a
            // second one.
            if(val2Cont.TryGetValue(val, out cont)) {
                return cont.RubyValue;
            }

            int address = Interlocked.Increment(ref currentAddress);

            cont = new CacheEntry {
                FreeFunc = () => {
                    address2cont.Remove(address);
                    val2Cont.Remove(val);
                }
            };

            // The integer key is passed as the data pointer, with no mark function and the entry's
            // callback as the free function.
            VALUE v = RubyInterop2.Api.rb_data_object_alloc(klass, new IntPtr(address), null, cont.FreeFunc);

            cont.NativeObject = val;
            address2cont[address] = cont;
            val2Cont[val] = cont;
            cont.RubyValue = v;

            // The dictionaries hold the .NET object for as long as the interpreter holds v, and the
            // free callback drops them; v is not kept alive through NativeWrapper, since the
            // dictionaries would keep it marked for good.
            return v;
        }
    }

    public class RubyDynamicObject : DynamicObject
    {
        private readonly IRubyValueHolder obj;

        /// <summary>
        /// Holds the value through a NativeWrapper subclass, so this object keeps the Ruby value
        /// referenced while it exists.
        /// </summary>
        public RubyDynamicObject(VALUE value)
        {
            obj = new PinnedValue(value);
        }

        private class PinnedValue : NativeWrapper
        {
            public PinnedValue(VALUE val) : base(val) { }
        }

        public override string ToString()
        {
            return obj.Value.ToString();
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var d = RubyInterop2.Api;
            var s = ConvertName(binder.Name);
            // Calls the method named by embedded string 88 with the converted name and proceeds
            // only when it returns true. Otherwise the base implementation returns false and the
            // dynamic call fails.
            if((bool)RubyInterop2.CallMethod(d, obj.Value, (ID) StringTable.ReadEmbeddedString(88), (VALUE) s)) {
                VALUE[] values = Array.ConvertAll(args, MarshalConvert);
                // Zero to four arguments use fixed-arity overloads; five or more pass the whole
                // converted array.
                switch (args.Length)
                {
                    case 0:
                        result = new RubyDynamicObject(RubyInterop2.CallMethod(d, obj.Value, (ID) s));
                        return true;
                    case 1:
                        result = new RubyDynamicObject(RubyInterop2.CallMethod(d, obj.Value, (ID) s, values[0]));
                        return true;
                    case 2:
                        result = new RubyDynamicObject(RubyInterop2.CallMethod(d, obj.Value, (ID) s, values[0], values[1]));
                        return true;
                    case 3:
                        result = new RubyDynamicObject(RubyInterop2.CallMethod(d, obj.Value, (ID) s, values[0], values[1], values[2]));
                        return true;
                    case 4:
                        result = new RubyDynamicObject(RubyInterop2.CallMethod(d, obj.Value, (ID) s, values[0], values[1], values[2], values[3]));
                        return true;
                    default:
                        result = new RubyDynamicObject(RubyInterop2.CallMethod(d, obj.Value, (ID) s, values)); 
                        return true;
                }
            }
            return base.TryInvokeMember(binder, args, out result);
        }

        /// <summary>
        /// Tests run in order: Ruby values and holders pass through unchanged, then bool, int,
        /// string and double. Single is widened to double. Arrays are converted element by element
        /// into a new Ruby array. Any other type, such as a boxed long, throws
        /// NotImplementedException.
        /// </summary>
        VALUE MarshalConvert(object o)
        {
            if (o == null) return VALUE.Nil;

            if(o is VALUE){
                return (VALUE)o;
            }

            // Must be tested before IRubyValueHolder, because RubyDynamicObject is not itself a
            // holder; it unwraps its private field.
            if(o is RubyDynamicObject){
                return ((RubyDynamicObject)o).obj.Value;
            }

            if(o is IRubyValueHolder){
                return ((IRubyValueHolder)o).Value;
            }

            if(o is bool){
                return (VALUE)(bool)o;
            }

            if(o is int){
                return (VALUE)(int)o;
            }

            if(o is string){
                return (VALUE)(string)o;
            }

            if(o is double){
                return (VALUE)(double)o;
            }

            if(o is Single){
                return (VALUE)(double)(Single)o;
            }

            if(o is Array){
                var a = (Array)o;
                var l = a.Length;
                var values = new VALUE[l];

                for (var i = 0; i < l; i++)
                {
                    // Recurses, so nested arrays become nested Ruby arrays and a null element
                    // becomes nil.
                    values[i] = MarshalConvert(a.GetValue(i));
                }
                return RubyInterop2.Api.rb_ary_new_from_values(l, values);
            }

            throw new NotImplementedException();
        }

        string ConvertName(string name)
        {
            // When the name ends with one of two embedded suffixes, the last three characters are
            // dropped and a matching embedded suffix is appended. Any other name is returned as
            // is.
            if (name.EndsWith(StringTable.ReadEmbeddedString(111)))
            {
                return name.Substring(0, name.Length - 3) + StringTable.ReadEmbeddedString(118);
            }
            else if (name.EndsWith(StringTable.ReadEmbeddedString(121)))
            {
                return name.Substring(0, name.Length - 3) + StringTable.ReadEmbeddedString(128);
            }

            return name;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var d = RubyInterop2.Api;
            var s = ConvertName(binder.Name);
            // A name starting with an uppercase letter is treated only as a constant. If the check
            // via embedded string 131 fails, no method call is tried and the base result is
            // returned.
            if (char.IsUpper(s, 0))
            {
                if((bool)RubyInterop2.CallMethod(d, obj.Value, (ID) StringTable.ReadEmbeddedString(131), (VALUE) s)) {
                    result = new RubyDynamicObject(d.rb_const_get(obj.Value, (ID) s));
                    return true;
                }
            }
            else if((bool)RubyInterop2.CallMethod(d, obj.Value, (ID) StringTable.ReadEmbeddedString(88), (VALUE) s))
            {
                // A lower-case name is read by calling the method of that name with no arguments,
                // after the same existence check as TryInvokeMember.
                result = new RubyDynamicObject(RubyInterop2.CallMethod(d, obj.Value, (ID) s));
                return true;
            }
            return base.TryGetMember(binder, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            var d = RubyInterop2.Api;
            var setterName = ConvertName(binder.Name);
            // The setter name is the converted name plus embedded string 160. The check and the
            // call both use that combined name, and the call passes the converted value as the
            // single argument.
            if ((bool)RubyInterop2.CallMethod(d, obj.Value, (ID) StringTable.ReadEmbeddedString(88), (VALUE) (setterName + StringTable.ReadEmbeddedString(160)))) {
                VALUE v = RubyInterop2.CallMethod(d, obj.Value, (ID) (setterName + StringTable.ReadEmbeddedString(160)), MarshalConvert(value));
                return true;
            }
            return base.TrySetMember(binder, value);
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            var d = RubyInterop2.Api;
            // Indexing maps to the method named by embedded string 163, checked the same way as
            // other members.
            if((bool)RubyInterop2.CallMethod(d, obj.Value, (ID) StringTable.ReadEmbeddedString(88), (VALUE) StringTable.ReadEmbeddedString(163))) {
                VALUE[] values = Array.ConvertAll(indexes, MarshalConvert);
                var l = values.Length;
                // Only single-index access is supported; any other count of indexes throws
                // NotImplementedException.
                if(l == 1)
                {
                    result = new RubyDynamicObject(RubyInterop2.CallMethod(d, obj.Value, (ID) StringTable.ReadEmbeddedString(163), values[0]));
                    return true;
                }
                else{
                    throw new NotImplementedException();
                }
            }
            return base.TryGetIndex(binder, indexes, out result);
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            // Each supported target type is produced by the matching explicit conversion on the
            // held RubyValue. Unlisted types fall back to the base implementation, which returns
            // false.
            if(binder.Type == typeof(VALUE)){
                result = (object)obj.Value;
                return true;
            }
            else if(binder.Type == typeof(bool)){
                result = (object)(bool)obj.Value;
                return true;
            }
            else if(binder.Type == typeof(string)){
                result = (string)obj.Value;
                return true;
            }
            else if(binder.Type == typeof(int)){
                // Goes through long and is then cast to int, so only values within int range come
                // through unchanged.
                result = (object)(int)(long)obj.Value;
                return true;
            }
            else if(binder.Type == typeof(double)){
                result = (object)(double)(double)obj.Value;
                return true;
            }
            else if(binder.Type == typeof(Single)){
                result = (object)(Single)(double)(double)obj.Value;
                return true;
            }
            else if (binder.Type == typeof(System.Collections.IEnumerable))
            {
                // Converts the value to a RubyValue array, then wraps each element, so the
                // enumeration yields RubyDynamicObject items.
                result = Array.ConvertAll((VALUE[])obj.Value, v => new RubyDynamicObject(v));
                return true;
            }

            return base.TryConvert(binder, out result);
        }
    }
}
