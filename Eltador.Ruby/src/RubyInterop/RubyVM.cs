namespace RubyInterop
{
    /// <summary>
    /// The values are set explicitly, so their numeric order runs Initial, Loading, Ready, Closed.
    /// Since Initial is 0, a default or uninitialized Stage reads as Initial.
    /// </summary>
    public enum Stage
    {
        Initial = 0,
        Loading = 1,
        Ready = 2,
        Closed = 3
    }

    /// <summary>
    /// Each member carries the name of a Ruby C API function. Ruby objects travel as RubyValue
    /// handles, interned names travel as Symbol ids, and callbacks use delegate types from
    /// RubyInterop2.
    /// </summary>
    public interface IRubyApi
    {
        RubyValue rb_define_module(string name);

        RubyValue rb_define_class(string name, RubyValue baseClass);

        RubyValue rb_define_class_under(RubyValue receiver, string name, RubyValue baseClass);

        /// <summary>
        /// These overloads differ only in the delegate shape. The argument count is a separate
        /// parameter, so nothing in the signatures ties the count to the delegate passed.
        /// </summary>
        RubyValue rb_define_method(RubyValue receiver, string name, RubyInterop2.VariadicMethod method, int numberOfArguments);

        RubyValue rb_define_method(RubyValue receiver, string name, RubyInterop2.NoArgMethod method, int numberOfArguments);

        RubyValue rb_define_method(RubyValue receiver, string name, RubyInterop2.OneArgMethod method, int numberOfArguments);

        RubyValue rb_define_method(RubyValue receiver, string name, RubyInterop2.TwoArgMethod method, int numberOfArguments);

        RubyValue rb_define_method(RubyValue receiver, string name, RubyInterop2.ThreeArgMethod method, int numberOfArguments);

        RubyValue rb_define_module_function(RubyValue receiver, string name, RubyInterop2.VariadicMethod method, int numberOfArguments);

        RubyValue rb_define_alloc_func(RubyValue baseClass, RubyInterop2.AllocFunc allocFunc);

        /// <summary>
        /// The parameter count is passed apart from the array, so it is not read from the array's
        /// length.
        /// </summary>
        RubyValue rb_class_new_instance(int numberOfParameters, RubyValue[] parameters, RubyValue baseClass);

        RubyValue rb_data_object_alloc(RubyValue baseClass, System.IntPtr pointer, RubyInterop2.VoidCallback markFunc, RubyInterop2.VoidCallback freeFunc);

        /// <summary>
        /// The Symbol returned here is the id taken by rb_const_get, rb_const_set, the rb_funcall
        /// family, rb_block_call and rb_id2sym.
        /// </summary>
        Symbol rb_intern(string name);

        RubyValue rb_const_get(RubyValue receiver, Symbol id);

        void rb_const_set(RubyValue receiver, Symbol id, RubyValue value);

        /// <summary>
        /// These overloads cover zero to four fixed arguments. For any other number, rb_funcall2
        /// takes an array instead.
        /// </summary>
        RubyValue rb_funcall(RubyValue receiver, Symbol id, int numberOfArguments);

        RubyValue rb_funcall(RubyValue receiver, Symbol id, int numberOfArguments, RubyValue arg0);

        RubyValue rb_funcall(RubyValue receiver, Symbol id, int numberOfArguments, RubyValue arg0, RubyValue arg1);

        RubyValue rb_funcall(RubyValue receiver, Symbol id, int numberOfArguments, RubyValue arg0, RubyValue arg1, RubyValue arg2);

        RubyValue rb_funcall(RubyValue receiver, Symbol id, int numberOfArguments, RubyValue arg0, RubyValue arg1, RubyValue arg2, RubyValue arg3);

        RubyValue rb_funcall2(RubyValue receiver, Symbol id, int numberOfArguments, RubyValue[] args);

        RubyValue rb_block_call(RubyValue receiver, Symbol id, int numberOfParameters, RubyValue[] parameters, RubyInterop2.BlockCallback func, RubyValue data);

        double rb_num2dbl(RubyValue obj);

        /// <summary>
        /// Conversions run both ways for double and long. For ulong there is a conversion into a
        /// RubyValue only.
        /// </summary>
        RubyValue rb_float_new_in_heap(double value);

        long rb_num2long(RubyValue obj);

        RubyValue rb_int2big(long value);

        RubyValue rb_uint2big(ulong value);

        RubyValue rb_obj_is_kind_of(RubyValue obj, RubyValue rubyClass);

        RubyValue rb_class_get_superclass(RubyValue rubyClass);

        RubyValue rb_gv_get(string name);

        /// <summary>
        /// The int from rb_utf8_encindex can be passed to rb_enc_associate_index to tag a string
        /// built here from raw bytes.
        /// </summary>
        RubyValue rb_str_new(byte[] bytes, int length);

        int rb_utf8_encindex();

        RubyValue rb_enc_associate_index(RubyValue str, int encodingIndex);

        RubyValue rb_hash_new();

        /// <summary>
        /// The memory range is given as a start pointer and an end pointer, not as a start and a
        /// count.
        /// </summary>
        void rb_gc_mark_locations(System.IntPtr startOfArray, System.IntPtr endOfArray);

        RubyValue rb_eval_string(string command);

        void rb_raise(RubyValue exceptionClass, string message);

        RubyValue rb_hash_aref(RubyValue hash, RubyValue key);

        void rb_hash_foreach(RubyValue hash, RubyInterop2.HashForeachCallback func, RubyValue data);

        RubyValue rb_id2sym(Symbol id);

        RubyValue rb_ary_new_from_values(int length, RubyValue[] elements);
    }

    /// <summary>
    /// Exposes one read-only RubyValue, with no setter.
    /// </summary>
    public interface IRubyValueHolder
    {
        RubyValue Value { get; }
    }
}
