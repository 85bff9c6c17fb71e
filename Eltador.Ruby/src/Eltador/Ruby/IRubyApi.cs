using System;

namespace Eltador.Ruby
{
    /// <summary>
    /// Represents the C extension API for Ruby
    /// </summary>
    public interface IRubyApi
    {
        /// <summary>
        /// Defines a top-level module.
        /// </summary>
        /// <param name="name">Module name</param>
        /// <returns>the value referring the new module.</returns>
        RubyValue rb_define_module(string name);

        /// <summary>
        /// Defines a top-level class.
        /// </summary>
        /// <param name="name">Class name</param>
        /// <param name="baseClass">Super class</param>
        /// <returns>the value of referring the new class.</returns>
        RubyValue rb_define_class(string name, RubyValue baseClass);

        /// <summary>
        /// Defines a class under the namespace of receiver.
        /// </summary>
        /// <param name="receiver">Namespace of the new class</param>
        /// <param name="name">Class name</param>
        /// <param name="baseClass">Super class</param>
        /// <returns>the value of referring the new class.</returns>
        RubyValue rb_define_class_under(RubyValue receiver, string name, RubyValue baseClass);

        /// <summary>
        /// Defines a method.
        /// </summary>
        /// <param name="receiver">Instance for the method</param>
        /// <param name="name">Name of the method</param>
        /// <param name="method">Method implementation</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <returns>the value referring the new method.</returns>
        RubyValue rb_define_method(RubyValue receiver, string name, RubyApi.RubyFunc method, int numberOfArguments);

        /// <summary>
        /// Defines a method.
        /// </summary>
        /// <param name="receiver">Instance for the method</param>
        /// <param name="name">Name of the method</param>
        /// <param name="method">Method implementation</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <returns>the value referring the new method.</returns>
        RubyValue rb_define_method(RubyValue receiver, string name, RubyApi.RubyFunc0 method, int numberOfArguments);

        /// <summary>
        /// Defines a method.
        /// </summary>
        /// <param name="receiver">Instance for the method</param>
        /// <param name="name">Name of the method</param>
        /// <param name="method">Method implementation</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <returns>the value referring the new method.</returns>
        RubyValue rb_define_method(RubyValue receiver, string name, RubyApi.RubyFunc1 method, int numberOfArguments);

        /// <summary>
        /// Defines a method.
        /// </summary>
        /// <param name="receiver">Instance for the method</param>
        /// <param name="name">Name of the method</param>
        /// <param name="method">Method implementation</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <returns>the value referring the new method.</returns>
        RubyValue rb_define_method(RubyValue receiver, string name, RubyApi.RubyFunc2 method, int numberOfArguments);

        /// <summary>
        /// Defines a method.
        /// </summary>
        /// <param name="receiver">Instance for the method</param>
        /// <param name="name">Name of the method</param>
        /// <param name="method">Method implementation</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <returns>the value referring the new method.</returns>
        RubyValue rb_define_method(RubyValue receiver, string name, RubyApi.RubyFunc3 method, int numberOfArguments);

        /// <summary>
        /// Defines a module function.
        /// <seealso cref="IRubyApi.rb_define_method(RubyValue, string, RubyApi.RubyFunc, int)"/>
        /// </summary>
        /// <param name="receiver">Instance for the method</param>
        /// <param name="name">Name of the method</param>
        /// <param name="method">Method implementation</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <returns>the value referring the new method.</returns>
        RubyValue rb_define_module_function(RubyValue receiver, string name, RubyApi.RubyFunc method, int numberOfArguments);

        /// <summary>
        /// Defines an allocation function
        /// </summary>
        /// <param name="baseClass">Instance of class to create the allocation function</param>
        /// <param name="allocFunc">Callback function to invoke</param>
        /// <returns>Returns <c>noreturn</c>. The passed obj should be returned from the function <c>func</c>.</returns>
        RubyValue rb_define_alloc_func(RubyValue baseClass, RubyApi.RubyAllocFunc allocFunc);

        /// <summary>
        /// Create a new instance of a class
        /// </summary>
        /// <param name="numberOfParameters">Number of parameters</param>
        /// <param name="parameters">The parameters</param>
        /// <param name="baseClass">The base class to instantiate</param>
        /// <returns></returns>
        RubyValue rb_class_new_instance(int numberOfParameters, RubyValue[] parameters, RubyValue baseClass);

        /// <summary>
        /// Allocates a Ruby TypedData object.
        /// </summary>
        /// <param name="baseClass">The Ruby class this data belongs to</param>
        /// <param name="pointer">Pointer to be kept internally whilst passed around as a VALUE (or object in Ruby).
        /// The pointer is passed as the second argument to freeFunc and markFunc.</param>
        /// <param name="markFunc">Callback function for the marking phase of garbage collection (optional, could be <c>null</c>).</param>
        /// <param name="freeFunc">Callback function for the sweeping phase of garbage collection (optional, could be <c>null</c>).</param>
        /// <returns></returns>
        RubyValue rb_data_object_alloc(RubyValue baseClass, IntPtr pointer, RubyApi.RubyDataFunc markFunc, RubyApi.RubyDataFunc freeFunc);

        /// <summary>
        /// Transform a given identifier into a Ruby symbol.
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns></returns>
        RubyId rb_intern(string name);

        /// <summary>
        /// Gets a constant
        /// </summary>
        /// <param name="receiver">Where to retrieve</param>
        /// <param name="id">The ID to retrieve</param>
        /// <returns></returns>
        RubyValue rb_const_get(RubyValue receiver, RubyId id);

        /// <summary>
        /// Sets a constant
        /// </summary>
        /// <param name="receiver">Where to retrieve</param>
        /// <param name="id">The ID to retrieve</param>
        /// <param name="value">The value to set</param>
        void rb_const_set(RubyValue receiver, RubyId id, RubyValue value);

        /// <summary>
        /// Performs the equivalent of a Ruby send/method_call/funcall
        /// </summary>
        /// <param name="receiver">Instance on which to perform the operation</param>
        /// <param name="id">The ID on the method to call</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <returns>The result of the command</returns>
        RubyValue rb_funcall(RubyValue receiver, RubyId id, int numberOfArguments);

        /// <summary>
        /// Performs the equivalent of a Ruby send/method_call/funcall
        /// </summary>
        /// <param name="receiver">Instance on which to perform the operation</param>
        /// <param name="id">The ID on the method to call</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <param name="arg0">First argument</param>
        /// <returns>The result of the command</returns>
        RubyValue rb_funcall(RubyValue receiver, RubyId id, int numberOfArguments, RubyValue arg0);

        /// <summary>
        /// Performs the equivalent of a Ruby send/method_call/funcall
        /// </summary>
        /// <param name="receiver">Instance on which to perform the operation</param>
        /// <param name="id">The ID on the method to call</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <param name="arg0">First argument</param>
        /// <param name="arg1">Second argument</param>
        RubyValue rb_funcall(RubyValue receiver, RubyId id, int numberOfArguments, RubyValue arg0, RubyValue arg1);

        /// <summary>
        /// Performs the equivalent of a Ruby send/method_call/funcall
        /// </summary>
        /// <param name="receiver">Instance on which to perform the operation</param>
        /// <param name="id">The ID on the method to call</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <param name="arg0">First argument</param>
        /// <param name="arg1">Second argument</param>
        /// <param name="arg2">Third argument</param>
        RubyValue rb_funcall(RubyValue receiver, RubyId id, int numberOfArguments, RubyValue arg0, RubyValue arg1, RubyValue arg2);

        /// <summary>
        /// Performs the equivalent of a Ruby send/method_call/funcall
        /// </summary>
        /// <param name="receiver">Instance on which to perform the operation</param>
        /// <param name="id">The ID on the method to call</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <param name="arg0">First argument</param>
        /// <param name="arg1">Second argument</param>
        /// <param name="arg2">Third argument</param>
        /// <param name="arg3">Fourth argument</param>
        /// <returns>The result of the command</returns>
        RubyValue rb_funcall(RubyValue receiver, RubyId id, int numberOfArguments, RubyValue arg0, RubyValue arg1, RubyValue arg2, RubyValue arg3);

        /// <summary>
        /// Performs the equivalent of a Ruby send/method_call/funcall
        /// </summary>
        /// <param name="receiver">Instance on which to perform the operation</param>
        /// <param name="id">The ID on the method to call</param>
        /// <param name="numberOfArguments">Number of arguments</param>
        /// <param name="args">The array of arguments</param>
        /// <returns>The result of the command</returns>
        RubyValue rb_funcall2(RubyValue receiver, RubyId id, int numberOfArguments, RubyValue[] args);

        /// <summary>
        /// Invokes Enumerable#each passing block.
        /// </summary>
        /// <param name="receiver">Instance on which to perform the operation</param>
        /// <param name="id">The ID on the method to call</param>
        /// <param name="numberOfParameters">Number of parameters</param>
        /// <param name="parameters">The parameters for the block</param>
        /// <param name="func">The block function</param>
        /// <param name="data">The optional user data being passed</param>
        /// <returns></returns>
        RubyValue rb_block_call(RubyValue receiver, RubyId id, int numberOfParameters, RubyValue[] parameters, RubyApi.RubyBlockFunc func, RubyValue data);

        /// <summary>
        /// Marshals a Ruby number into a C# <c>double</c>
        /// </summary>
        /// <param name="obj">Ruby number</param>
        /// <returns>The numeric value</returns>
        double rb_num2dbl(RubyValue obj);

        /// <summary>
        /// Converts a <c>double</c> into a Ruby <c>double</c>
        /// </summary>
        /// <param name="value">The C# double to convert</param>
        /// <returns>The <c>RubyValue</c> convered memory into a Ruby <c>double</c></returns>
        RubyValue rb_float_new_in_heap(double value);

        /// <summary>
        /// Marshals a Ruby number into a C# <c>int</c>
        /// </summary>
        /// <param name="obj">Ruby number</param>
        /// <returns>The numeric value</returns>
        int rb_num2long(RubyValue obj);

        /// <summary>
        /// Marshals a Ruby number into a C# <c>uint</c>
        /// </summary>
        /// <param name="obj">Ruby number</param>
        /// <returns>The numeric value</returns>
        uint rb_num2ulong(RubyValue obj);

        /// <summary>
        /// Marshals a Ruby number into a C# <c>long</c>
        /// </summary>
        /// <param name="obj">Ruby number</param>
        /// <returns>The numeric value</returns>
        long rb_num2ll(RubyValue obj);

        /// <summary>
        /// Marshals a Ruby number into a C# <c>ulong</c>
        /// </summary>
        /// <param name="obj">Ruby number</param>
        /// <returns>The numeric value</returns>
        ulong rb_num2ull(RubyValue obj);

        /// <summary>
        /// Converts a long into a Ruby Bignum
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <returns>Ruby value of a Bignum</returns>
        RubyValue rb_int2big(long value);

        /// <summary>
        /// Converts a ulong into a Ruby Bignum
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <returns>Ruby value of a Bignum</returns>
        RubyValue rb_uint2big(ulong value);

        /// <summary>
        /// Determines whether the specified instance might be instance of class
        /// </summary>
        /// <param name="obj">The object</param>
        /// <param name="rubyClass">The class/module to check</param>
        /// <returns>If obj is instance of klass/module or not</returns>
        RubyValue rb_obj_is_kind_of(RubyValue obj, RubyValue rubyClass);

        /// <summary>
        /// Returns the superclass of a Ruby class
        /// </summary>
        /// <param name="rubyClass">The class</param>
        /// <returns>The superclass</returns>
        RubyValue rb_class_get_superclass(RubyValue rubyClass);

        /// <summary>
        /// Gets the global variable with the supplied name
        /// </summary>
        /// <param name="name">Name of the global variable</param>
        /// <returns>The value of the global variable</returns>
        RubyValue rb_gv_get(string name);

        /// <summary>
        /// Creates a new Ruby string using the provided bytes
        /// </summary>
        /// <param name="bytes">UTF bytes</param>
        /// <param name="length">Number of bytes passed</param>
        RubyValue rb_str_new(byte[] bytes, int length);

        /// <summary>
        /// Returns the index of the encoding UTF-8.
        /// </summary>
        /// <returns></returns>
        int rb_utf8_encindex();

        /// <summary>
        /// Associates a string with a character encoding
        /// </summary>
        /// <param name="str">The character string</param>
        /// <param name="encodingIndex">The index of the encoding</param>
        /// <returns></returns>
        RubyValue rb_enc_associate_index(RubyValue str, int encodingIndex);

        /// <summary>
        /// Returns a new empty Ruby <c>Hash</c>
        /// </summary>
        /// <returns>The new Ruby <c>Hash</c></returns>        
        RubyValue rb_hash_new();

        /// <summary>
        /// This function is used to mark potential islands of Ruby value at the refinfo struct.
        /// </summary>
        /// <param name="startOfArray">Buffer of VALUEs</param>
        /// <param name="endOfArray">The end of the buffer</param>
        void rb_gc_mark_locations(nint startOfArray, nint endOfArray);

        /// <summary>
        /// Instructs Ruby to parse the input and run it
        /// </summary>
        /// <param name="command">The evaluation command</param>
        /// <returns>The result of this evaluation</returns>
        RubyValue rb_eval_string(string command);

        /// <summary>
        /// Raises an exception of the supplied class with the supplied message
        /// </summary>
        /// <param name="exceptionClass">Class that derives from exceptions</param>
        /// <param name="message">The message to show on the exception</param>
        void rb_raise(RubyValue exceptionClass, string message);

        /// <summary>
        /// Performs a hash lookup for the specified key, to retrieve the value that is
        /// associated to that key on the specified hash.
        /// </summary>
        /// <param name="hash">The <c>Hash</c> to search the key on</param>
        /// <param name="key">The <c>Hash</c> key to look for</param>
        /// <returns>The value associated with the supplied key or <c>Qnil</c> if not found</returns>
        RubyValue rb_hash_aref(RubyValue hash, RubyValue key);

        /// <summary>
        /// Performs an iterator over a hash
        /// </summary>
        /// <param name="hash">The <c>Hash</c> to iterate</param>
        /// <param name="func">The function callback</param>
        /// <param name="data">Custom data passed to the callback <see cref="RubyApi.RubyHashIteratorFunc"/></param>
        void rb_hash_foreach(RubyValue hash, RubyApi.RubyHashIteratorFunc func, RubyValue data);

        /// <summary>
        /// Converts a <c>RubyId</c> into a native Ruby <c>VALUE</c>, referred as
        /// <c>RubyValue</c> in C#. 
        /// </summary>
        /// <param name="id">The <c>RubyId</c> to go from</param>
        /// <returns>The corresponding <c>RubyValue</c></returns>
        RubyValue rb_id2sym(RubyId id);

        /// <summary>
        /// Creates an <c>Array</c> composed of passed <paramref name="length"/> number of <c>Object</c>
        /// argument pointers, which can then be passed back to Ruby
        /// </summary>
        /// <param name="length">Length of the array</param>
        /// <param name="elements">The object instances</param>
        /// <returns></returns>
        RubyValue rb_ary_new_from_values(int length, params RubyValue[] elements);
    }
}
