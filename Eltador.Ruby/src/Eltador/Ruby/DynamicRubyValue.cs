/*
 * Exposes a Ruby value to C# dynamic code by forwarding member calls, property gets and sets,
 * single indexing and conversions to the Ruby object through Do. Each operation first asks the
 * object respond_to? (or const_defined? for capitalized names). If that check fails, it falls back
 * to the DynamicObject base, which returns false so the binder reports the member as missing.
 * Arguments pass through ConvertToRubyValue, and every Ruby result is wrapped in a new
 * DynamicRubyValue so calls can be chained.
 */
using System;
using System.Dynamic;
using static Eltador.Ruby.RubyApi;

namespace Eltador.Ruby
{
    public class DynamicRubyValue : DynamicObject
    {
        /// <summary>
        /// RubyInstance is abstract; this subclass lets the wrapper reuse it, and the base
        /// constructor records the value weakly so RubyInstance's marker keeps it from the Ruby GC
        /// while this wrapper lives.
        /// </summary>
        private class DummyRubyInstance : RubyInstance
        {
            public DummyRubyInstance(RubyValue value) : base(value)
            {
            }
        }

        private readonly IRubyInstance _value;

        public DynamicRubyValue(RubyValue value)
        {
            _value = new DummyRubyInstance(value);
        }

        public override string ToString()
        {
            return _value.Value.ToString();
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var api = Do;
            var methodName = FormatName(binder.Name);
            // The method name string is interned into a RubyId by the implicit conversion, and it
            // is also passed as a Ruby string argument to respond_to?.
            var responds = (bool)api.rb_funcallv(_value.Value, "respond_to?", (RubyValue)methodName);
            if (responds)
            {
                var newArgs = Array.ConvertAll(args, ConvertToRubyValue);

                // Up to four arguments use the fixed-count rb_funcall overloads; five or more go
                // through the params overload, which hands the whole array to rb_funcall2.
                switch (args.Length)
                {
                    case 0: result = new DynamicRubyValue(api.rb_funcallv(_value.Value, methodName)); break;
                    case 1: result = new DynamicRubyValue(api.rb_funcallv(_value.Value, methodName, newArgs[0])); break;
                    case 2: result = new DynamicRubyValue(api.rb_funcallv(_value.Value, methodName, newArgs[0], newArgs[1])); break;
                    case 3: result = new DynamicRubyValue(api.rb_funcallv(_value.Value, methodName, newArgs[0], newArgs[1], newArgs[2])); break;
                    case 4: result = new DynamicRubyValue(api.rb_funcallv(_value.Value, methodName, newArgs[0], newArgs[1], newArgs[2], newArgs[3])); break;
                    default: result = new DynamicRubyValue(api.rb_funcallv(_value.Value, methodName, newArgs)); break;
                }

                return true;
            }

            return base.TryInvokeMember(binder, args, out result);
        }

        /// <summary>
        /// Null becomes nil; RubyValues and wrappers are unwrapped; bool, int, string, double and
        /// float use RubyValue's explicit conversions. Any array becomes a new Ruby array,
        /// converting each element and recursing into nested arrays. Any other type throws
        /// ArgumentException.
        /// </summary>
        private static RubyValue ConvertToRubyValue(object obj)
        {
            if (obj == null)
                return RubyValue.Nil;

            if (obj is RubyValue value) return value;
            if (obj is DynamicRubyValue dynvalue) return dynvalue._value.Value;
            if (obj is IRubyInstance instance) return instance.Value;
            if (obj is bool b) return (RubyValue)b;
            if (obj is int i) return (RubyValue)i;
            if (obj is string s) return (RubyValue)s;
            if (obj is double d) return (RubyValue)d;
            if (obj is float f) return (RubyValue)f;
            if (obj is Array arr)
            {
                var length = arr.Length;
                var newArr = new RubyValue[length];
                for (var index = 0; index < length; index++)
                    newArr[index] = ConvertToRubyValue(arr.GetValue(index));
                return Do.rb_ary_new_from_values(length, newArr);
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Example: save_EM becomes save!, empty_QM becomes empty?, and a name with neither suffix
        /// is returned unchanged. Only one suffix is replaced.
        /// </summary>
        private static string FormatName(string name)
        {
            if (name.EndsWith("_EM")) return name.Substring(0, name.Length - 3) + "!";
            if (name.EndsWith("_QM")) return name.Substring(0, name.Length - 3) + "?";
            return name;
        }
        
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var api = Do;

            var methodName = FormatName(binder.Name);
            // A name starting with an upper-case letter is looked up only as a constant through
            // const_defined? and rb_const_get. If no such constant is defined, it is never tried
            // as a method; lower-case names are called as zero-argument methods.
            if (char.IsUpper(methodName, 0))
            {
                if ((bool) api.rb_funcallv(_value.Value, (RubyId) "const_defined?", (RubyValue)methodName))
                {
                    result = new DynamicRubyValue(api.rb_const_get(_value.Value, methodName));
                    return true;
                }
            }
            else
            {
                // Otherwise try a 0-ary global or instance method
                var responds = (bool)api.rb_funcallv(_value.Value, (RubyId)"respond_to?", (RubyValue)methodName);
                if (responds)
                {
                    result = new DynamicRubyValue(api.rb_funcallv(_value.Value, methodName));
                    return true;
                }
            }

            return base.TryGetMember(binder, out result);
        }

        /// <summary>
        /// Assignment x.name = v calls the Ruby writer name=, so it only succeeds when the object
        /// responds to that writer. FormatName runs first, so a suffix becomes ! or ? before = is
        /// appended.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            var api = Do;

            var methodName = FormatName(binder.Name);
            var responds = (bool)api.rb_funcallv(_value.Value, (RubyId)"respond_to?", (RubyValue)(methodName + "="));
            if (responds)
            {
                api.rb_funcallv(_value.Value, (RubyId)(methodName + "="), ConvertToRubyValue(value));
                return true;
            }

            return base.TrySetMember(binder, value);
        }

        /// <summary>
        /// Only a single index is supported: obj[a] calls [] with one converted argument. If the
        /// object has [], obj[a, b] throws NotSupportedException.
        /// </summary>
        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            var api = Do;

            var responds = (bool)api.rb_funcallv(_value.Value, (RubyId)"respond_to?", (RubyValue)"[]");
            if (responds)
            {
                var newIndexes = Array.ConvertAll(indexes, ConvertToRubyValue);
                if (newIndexes.Length == 1)
                {
                    result = new DynamicRubyValue(api.rb_funcallv(_value.Value, (RubyId)"[]", newIndexes[0]));
                    return true;
                }
                throw new NotSupportedException();
            }
            return base.TryGetIndex(binder, indexes, out result);
        }

        /// <summary>
        /// Float is read as a Ruby double and narrowed. IEnumerable converts the Ruby array into an
        /// array of DynamicRubyValue wrappers. Any other target type goes to the base, which fails.
        /// </summary>
        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            if (binder.Type == typeof(RubyValue)) { result = _value.Value; return true; }
            if (binder.Type == typeof(bool)) { result = (bool) _value.Value; return true; }
            if (binder.Type == typeof(string)) { result = (string) _value.Value; return true; }
            if (binder.Type == typeof(int)) { result = (int) _value.Value; return true; }
            if (binder.Type == typeof(double)) { result = (double) _value.Value; return true; }
            if (binder.Type == typeof(float)) { result = (float) (double) _value.Value; return true; }
            if (binder.Type == typeof(System.Collections.IEnumerable)) { result = Array.ConvertAll((RubyValue[]) _value.Value, x => new DynamicRubyValue(x)); return true; }
            return base.TryConvert(binder, out result);
        }
    }
}
