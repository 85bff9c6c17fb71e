using System;
using System.Runtime.InteropServices;


namespace RubyInterop
{
    public static class RubyInterop2
    {
        private static IRubyApi api;
        private static Action<string> logFunc;
        private static RubyValue objectClass;
        private static RubyValue fixnumClass;
        private static RubyValue floatClass;
        private static RubyValue symbolClass;
        private static RubyValue nilClass;
        private static RubyValue trueClass;
        private static RubyValue falseClass;
        private static RubyValue exceptionClass;

        /// <summary>
        /// Gets the Ruby API.
        /// </summary>
        public static IRubyApi Api
        {
            get { return api; }
            private set { api = value; }
        }

        private static Action<string> LogFunc
        {
            get { return logFunc; }
            set { logFunc = value; }
        }

        // exceptions thrown inside of a MethodDelegate will result in crash without any details
        // on the .NET side, so use this method to log/forward exceptions while inside of those functions

        /// <summary>
        /// Notifies Ruby of the exception.
        /// </summary>
        /// <param name="e">The .NET exception.</param>
        /// <returns>An undefined value.</returns>
        public static RubyValue RaiseException(Exception e)
        {
            // Logging comes first because rb_raise does not return normally; anything placed after
            // it may never run.
            LogException(e);
            Api.rb_raise(ExceptionClass, e.ToString());

            // Reached only if rb_raise returns; callers return this value straight to Ruby.
            return RubyValue.Undefined;
        }

        /// <summary>
        /// Logs the specified exception.
        /// </summary>
        /// <param name="e">The exception.</param>
        public static void LogException(Exception e)
        {
            // Throws if Initialize has not been called, since LogFunc is null until then.
            LogFunc.Invoke(e.ToString());
        }

        /// <summary>
        /// Defines a method implemented via the .NET delegate. 
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to define the method.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="callback">The .NET delegate.</param>
        /// <returns>The method.</returns>
        public static RubyValue DefineMethod(
            this IRubyApi api,
            RubyValue target,
            string methodName,
            VariadicMethod callback)
        {
            // Ruby calls the wrapper, not the callback, so every exception is caught on the
            // managed side and turned into a Ruby error instead of unwinding across the native
            // boundary.
            VariadicMethod wrapper = new VariadicMethodInvoker { Callback = callback }.Dispatch;
            // The handle is never freed and its value is discarded, so the wrapper delegate stays
            // reachable for the life of the process; Ruby keeps only a native function pointer,
            // and if the delegate were collected a later call from Ruby would jump into freed
            // code.
            GCHandle handle = GCHandle.Alloc(wrapper);

            // Arity -1 makes Ruby pass (argc, argv, self), which matches the VariadicMethod
            // signature; the arity and the delegate shape must change together.
            return api.rb_define_method(target, methodName, wrapper, -1);
        }

        /// <summary>
        /// Defines a method implemented via the .NET delegate. 
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to define the method.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="callback">The .NET delegate.</param>
        /// <returns>The method.</returns>
        public static RubyValue DefineMethod(
            this IRubyApi api,
            RubyValue target,
            string methodName,
            NoArgMethod callback)
        {
            NoArgMethod wrapper = new NoArgMethodInvoker { Callback = callback }.Dispatch;
            GCHandle handle = GCHandle.Alloc(wrapper);

            // Arity 0 means Ruby passes only self, matching NoArgMethod.
            return api.rb_define_method(target, methodName, wrapper, 0);
        }

        /// <summary>
        /// Defines a method implemented via the .NET delegate. 
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to define the method.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="callback">The .NET delegate.</param>
        /// <returns>The method.</returns>
        public static RubyValue DefineMethod(
            this IRubyApi api,
            RubyValue target,
            string methodName,
            OneArgMethod callback)
        {
            OneArgMethod wrapper = new OneArgMethodInvoker { Callback = callback }.Dispatch;
            GCHandle handle = GCHandle.Alloc(wrapper);

            // Arity 1 means Ruby passes self then one argument, matching OneArgMethod.
            return api.rb_define_method(target, methodName, wrapper, 1);
        }

        /// <summary>
        /// Defines a method implemented via the .NET delegate. 
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to define the method.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="callback">The .NET delegate.</param>
        /// <returns>The method.</returns>
        public static RubyValue DefineMethod(
            this IRubyApi api,
            RubyValue target,
            string methodName,
            TwoArgMethod callback)
        {
            TwoArgMethod wrapper = new TwoArgMethodInvoker { Callback = callback }.Dispatch;
            GCHandle handle = GCHandle.Alloc(wrapper);

            // Arity 2 matches TwoArgMethod: self followed by two arguments.
            return api.rb_define_method(target, methodName, wrapper, 2);
        }

        /// <summary>
        /// Defines a method implemented via the .NET delegate. 
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to define the method.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="callback">The .NET delegate.</param>
        /// <returns>The method.</returns>
        public static RubyValue DefineMethod(
            this IRubyApi api,
            RubyValue target,
            string methodName,
            ThreeArgMethod callback)
        {
            ThreeArgMethod wrapper = new ThreeArgMethodInvoker { Callback = callback }.Dispatch;
            GCHandle handle = GCHandle.Alloc(wrapper);

            // Arity 3 matches ThreeArgMethod: self followed by three arguments.
            return api.rb_define_method(target, methodName, wrapper, 3);
        }

        /// <summary>
        /// Defines a module function implemented via the .NET delegate. 
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to define the function.</param>
        /// <param name="methodName">Name of the function.</param>
        /// <param name="callback">The .NET delegate.</param>
        /// <returns>The function.</returns>
        public static RubyValue DefineModuleFunction(
            this IRubyApi api,
            RubyValue target,
            string methodName,
            VariadicMethod callback)
        {
            VariadicMethod wrapper = new VariadicModuleFunctionInvoker { Callback = callback }.Dispatch;
            GCHandle handle = GCHandle.Alloc(wrapper);

            // Arity -1 gives the (argc, argv, self) form; a module function is callable both on
            // the module and as a private instance method.
            return api.rb_define_module_function(target, methodName, wrapper, -1);
        }

        /// <summary>
        /// Sets the allocation function.
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="classObject">The class object.</param>
        /// <param name="function">The allocation function.</param>
        /// <returns></returns>
        public static RubyValue DefineAllocator(
           this IRubyApi api,
           RubyValue classObject,
            AllocFunc function)
        {
            // The allocator gets the same exception guard as the methods, so a failing allocation
            // raises in Ruby rather than crashing the host.
            AllocFunc wrapper = new AllocFuncInvoker { Callback = function }.Dispatch;
            GCHandle handle = GCHandle.Alloc(wrapper);

            return api.rb_define_alloc_func(classObject, wrapper);
        }

        /// <summary>
        /// Invokes a method on the Ruby instance with no arguments.
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to call the method.</param>
        /// <param name="method">Name of the method.</param>
        /// <returns>The result of calling the method.</returns>
        public static RubyValue CallMethod(
            this IRubyApi api,
            RubyValue target,
            Symbol method)
        {
            // The count passed to rb_funcall must equal the number of trailing values, here zero.
            return api.rb_funcall(target, method, 0);
        }

        /// <summary>
        /// Invokes a method on the Ruby instance with 1 argument.
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to call the method.</param>
        /// <param name="method">Name of the method.</param>
        /// <param name="param1">The first argument.</param>
        /// <returns>The result of calling the method.</returns>
        public static RubyValue CallMethod(
            this IRubyApi api,
            RubyValue target,
            Symbol method,
            RubyValue param1)
        {
            // The count 1 must match the single trailing value.
            return api.rb_funcall(target, method, 1, param1);
        }

        /// <summary>
        /// Invokes a method on the Ruby instance with 2 arguments.
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to call the method.</param>
        /// <param name="method">Name of the method.</param>
        /// <param name="param1">The first argument.</param>
        /// <param name="param2">The second argument.</param>
        /// <returns>The result of calling the method.</returns>
        public static RubyValue CallMethod(
            this IRubyApi api,
            RubyValue target,
            Symbol method,
            RubyValue param1,
            RubyValue param2)
        {
            // The count 2 must match the two trailing values.
            return api.rb_funcall(target, method, 2, param1, param2);
        }

        /// <summary>
        /// Invokes a method on the Ruby instance with 3 arguments.
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to call the method.</param>
        /// <param name="method">Name of the method.</param>
        /// <param name="param1">The first argument.</param>
        /// <param name="param2">The second argument.</param>
        /// <param name="param3">The third argument.</param>
        /// <returns>The result of calling the method.</returns>
        public static RubyValue CallMethod(
            this IRubyApi api,
            RubyValue target,
            Symbol method,
            RubyValue param1,
            RubyValue param2,
            RubyValue param3)
        {
            // The count 3 must match the three trailing values.
            return api.rb_funcall(target, method, 3, param1, param2, param3);
        }

        /// <summary>
        /// Invokes a method on the Ruby instance with 4 arguments.
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to call the method.</param>
        /// <param name="method">Name of the method.</param>
        /// <param name="param1">The first argument.</param>
        /// <param name="param2">The second argument.</param>
        /// <param name="param3">The third argument.</param>
        /// <param name="param4">The fourth argument.</param>
        /// <returns>The result of calling the method.</returns>
        public static RubyValue CallMethod(
            this IRubyApi api,
            RubyValue target,
            Symbol method,
            RubyValue param1,
            RubyValue param2,
            RubyValue param3,
            RubyValue param4)
        {
            // The count 4 must match the four trailing values.
            return api.rb_funcall(target, method, 4, param1, param2, param3, param4);
        }

        /// <summary>
        /// Invokes a method on the Ruby instance with an arbitrary number of arguments.
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="target">Object on which to call the method.</param>
        /// <param name="method">Name of the method.</param>
        /// <param name="parameters">The arguments.</param>
        /// <returns>The result of calling the method.</returns>
        public static RubyValue CallMethod(
            this IRubyApi api,
            RubyValue target,
            Symbol method,
            params RubyValue[] parameters)
        {
            // The argument count is taken from the array, so an empty array calls the method with
            // no arguments; a null array throws here.
            return api.rb_funcall2(target, method, parameters.Length, parameters);
        }

        /// <summary>
        /// Initializes the common Ruby classes.
        /// </summary>
        /// <param name="api">The Ruby API.</param>
        /// <param name="log">The function receiving log messages.</param>
        public static void Initialize(
            IRubyApi api,
            Action<string> log)
        {
            // Api and LogFunc are set before any Ruby call, because the lookups below and any
            // exception handling depend on them.
            Api = api;
            LogFunc = log;
            
            // initialize common classes and modules
            Symbol classMethod;
            classMethod = StringTable.ReadEmbeddedString(168);
            // The classes of nil, true and false are obtained by calling a method on the immediate
            // values themselves, which needs no constant lookup.
            NilClass = CallMethod(Api, RubyValue.Nil, classMethod);
            TrueClass = CallMethod(Api, RubyValue.True, classMethod);
            FalseClass = CallMethod(Api, RubyValue.False, classMethod);
            // Object is derived from NilClass, so this line must run after NilClass is set.
            Object = CallMethod(Api, NilClass, StringTable.ReadEmbeddedString(179));
            // The remaining classes are looked up as constants on Object, so Object must be
            // assigned before these lookups.
            Fixnum = Api.rb_const_get(Object, StringTable.ReadEmbeddedString(200));
            Float = Api.rb_const_get(Object, StringTable.ReadEmbeddedString(213));
            Symbol = Api.rb_const_get(Object, StringTable.ReadEmbeddedString(224));
            // ExceptionClass stays unset until this line; RaiseException used before Initialize
            // completes passes an unset class to rb_raise.
            ExceptionClass = Api.rb_const_get(Object, StringTable.ReadEmbeddedString(237));
        }

        /// <summary>
        /// Holds the value cached by Initialize; it is only assigned there.
        /// </summary>
        public static RubyValue Object
        {
            get { return objectClass; }
            private set { objectClass = value; }
        }

        public static RubyValue Fixnum
        {
            get { return fixnumClass; }
            private set { fixnumClass = value; }
        }

        public static RubyValue Float
        {
            get { return floatClass; }
            private set { floatClass = value; }
        }

        public static RubyValue Symbol
        {
            get { return symbolClass; }
            private set { symbolClass = value; }
        }

        public static RubyValue NilClass
        {
            get { return nilClass; }
            private set { nilClass = value; }
        }

        public static RubyValue TrueClass
        {
            get { return trueClass; }
            private set { trueClass = value; }
        }

        public static RubyValue FalseClass
        {
            get { return falseClass; }
            private set { falseClass = value; }
        }

        public static RubyValue ExceptionClass
        {
            get { return exceptionClass; }
            private set { exceptionClass = value; }
        }

        /// <summary>
        /// Wraps a variadic callback so that a managed exception is logged and re-raised in Ruby
        /// instead of escaping into native code.
        /// </summary>
        private sealed class VariadicMethodInvoker
        {
            public VariadicMethod Callback;
            public VariadicMethodInvoker()
            {
            }

            internal RubyValue Dispatch(int argc, RubyValue[] argv, RubyValue self)
            {
                try
                {
                    return Callback.Invoke(argc, argv, self);
                }
                catch (Exception e)
                {
                    // The try/catch must stay in place; an exception leaving a delegate called
                    // from Ruby ends the process without details.
                    return RubyInterop2.RaiseException(e);
                }
            }
        }

        /// <summary>
        /// Same exception guard for methods that take only self.
        /// </summary>
        private sealed class NoArgMethodInvoker
        {
            public NoArgMethod Callback;
            public NoArgMethodInvoker()
            {
            }

            internal RubyValue Dispatch(RubyValue self)
            {
                try
                {
                    return Callback.Invoke(self);
                }
                catch (Exception e)
                {
                    return RubyInterop2.RaiseException(e);
                }
            }
        }

        /// <summary>
        /// Same exception guard for methods with one argument after self.
        /// </summary>
        private sealed class OneArgMethodInvoker
        {
            public OneArgMethod Callback;
            public OneArgMethodInvoker()
            {
            }

            internal RubyValue Dispatch(RubyValue self, RubyValue arg1)
            {
                try
                {
                    return Callback.Invoke(self, arg1);
                }
                catch (Exception e)
                {
                    return RubyInterop2.RaiseException(e);
                }
            }
        }

        /// <summary>
        /// Same exception guard for methods with two arguments after self.
        /// </summary>
        private sealed class TwoArgMethodInvoker
        {
            public TwoArgMethod Callback;
            public TwoArgMethodInvoker()
            {
            }

            internal RubyValue Dispatch(RubyValue self, RubyValue arg1, RubyValue arg2)
            {
                try
                {
                    return Callback.Invoke(self, arg1, arg2);
                }
                catch (Exception e)
                {
                    return RubyInterop2.RaiseException(e);
                }
            }
        }

        /// <summary>
        /// Same exception guard for methods with three arguments after self.
        /// </summary>
        private sealed class ThreeArgMethodInvoker
        {
            public ThreeArgMethod Callback;
            public ThreeArgMethodInvoker()
            {
            }

            internal RubyValue Dispatch(RubyValue self, RubyValue arg1, RubyValue arg2, RubyValue arg3)
            {
                try
                {
                    return Callback.Invoke(self, arg1, arg2, arg3);
                }
                catch (Exception e)
                {
                    return RubyInterop2.RaiseException(e);
                }
            }
        }

        /// <summary>
        /// Same guard as VariadicMethodInvoker, used for module functions.
        /// </summary>
        private sealed class VariadicModuleFunctionInvoker
        {
            public VariadicMethod Callback;
            public VariadicModuleFunctionInvoker()
            {
            }

            internal RubyValue Dispatch(int argc, RubyValue[] argv, RubyValue self)
            {
                try
                {
                    return Callback.Invoke(argc, argv, self );
                }
                catch (Exception e)
                {
                    return RubyInterop2.RaiseException(e);
                }
            }
        }

        /// <summary>
        /// Guards the allocation callback; on failure Ruby gets an exception instead of an
        /// allocated object.
        /// </summary>
        private sealed class AllocFuncInvoker
        {
            public AllocFunc Callback;
            public AllocFuncInvoker()
            {
            }

            internal RubyValue Dispatch(RubyValue klass)
            {
                try
                {
                    return Callback.Invoke(klass);
                }
                catch (Exception e)
                {
                    return RubyInterop2.RaiseException(e);
                }
            }
        }

        #region Function Pointer

        /// <summary>
        /// Represents a callback without parameters and result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void VoidCallback();

        /// <summary>
        /// Represents an iteration callback over a Ruby Hash.
        /// </summary>
        /// <param name="key">The key object.</param>
        /// <param name="value">The value object.</param>
        /// <param name="data">The additional data.</param>
        /// <returns>The result of the function.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate Stage HashForeachCallback(RubyValue key, RubyValue value, RubyValue data);

        /// <summary>
        /// Represents a Ruby block callback.
        /// </summary>
        /// <param name="blockArg">The block argument.</param>
        /// <param name="data">Additional data.</param>
        /// <param name="numberOfParameters">The number of parameters.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The result of the method.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue BlockCallback(RubyValue blockArg, RubyValue data, int numberOfParameters, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] RubyValue[] parameters);

        /// <summary>
        /// Represents a Ruby method with a variable number of parameters and no block.
        /// </summary>
        /// <param name="numberOfParameters">The number of parameters.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="self">The instance on which the method was called.</param>
        /// <returns>The result of the method.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue VariadicMethod(int numberOfParameters, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] RubyValue[] parameters, RubyValue self);

        /// <summary>
        /// Represents a Ruby method with 2 parameters and no block.
        /// </summary>
        /// <param name="self">The instance on which the method was called.</param>
        /// <param name="arg1">The first argument.</param>
        /// <param name="arg2">The second argument.</param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue TwoArgMethod(RubyValue self, RubyValue arg1, RubyValue arg2);

        /// <summary>
        /// Represents a Ruby method with 3 parameters and no block.
        /// </summary>
        /// <param name="self">The instance on which the method was called.</param>
        /// <param name="arg1">The first argument.</param>
        /// <param name="arg2">The second argument.</param>
        /// <param name="arg3">The third argument.</param>
        /// <returns></returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue ThreeArgMethod(RubyValue self, RubyValue arg1, RubyValue arg2, RubyValue arg3);

        /// <summary>
        /// Represents a Ruby method with 0 parameters and no block.
        /// </summary>
        /// <param name="self">The instance on which the method was called.</param>
        /// <returns>The result of the method.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue NoArgMethod(RubyValue self);

        /// <summary>
        /// Represents a method with 1 parameter and no block.
        /// </summary>
        /// <param name="self">The instance on which the method was called.</param>
        /// <param name="arg1">The first argument.</param>
        /// <returns>The result of the method.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue OneArgMethod(RubyValue self, RubyValue arg1);

        /// <summary>
        /// Represents an allocation function for an object's class.
        /// </summary>
        /// <param name="baseClass">The base class.</param>
        /// <returns>The result of the allocation.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue AllocFunc(RubyValue baseClass);

        #endregion
    }
}
