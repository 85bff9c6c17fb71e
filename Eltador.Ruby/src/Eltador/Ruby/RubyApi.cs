/*
 * Holds the process-wide Ruby API object and core class values, and adds extension helpers over
 * IRubyApi. Initialize must run first: it sets Do and the log callback, which the helpers,
 * RubyId's string conversion and RubyInstance's static setup all read, then looks up the core
 * classes. The rb_define helpers wrap each C# callback so a .NET exception is logged and raised in
 * Ruby as Exception instead of crossing into native code. They also keep the wrapper alive with a
 * GCHandle. The rb_funcallv overloads map argument counts onto rb_funcall or rb_funcall2.
 */
using System;
using System.Runtime.InteropServices;
using Eltador.Ruby;

namespace Eltador.Ruby
{
    public static class RubyApi
    {
        public static IRubyApi Do { get; private set; }
        private static Action<string> LogFunc { get; set; }

        /// <summary>
        /// Callback shapes handed to native code. RubyFunc receives argc, argv and self, matching
        /// arity -1; RubyFunc0 to RubyFunc3 take self plus that many fixed arguments.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue RubyFunc(int numberOfParameters, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] RubyValue[] parameters, RubyValue self);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue RubyFunc0(RubyValue self);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue RubyFunc1(RubyValue self, RubyValue arg1);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue RubyFunc2(RubyValue self, RubyValue arg1, RubyValue arg2);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue RubyFunc3(RubyValue self, RubyValue arg1, RubyValue arg2, RubyValue arg3);
        /// <summary>
        /// Receives the yielded value, the data argument given to rb_block_call, and the argument
        /// count and array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue RubyBlockFunc(RubyValue blockArg, RubyValue data, int numberOfParameters, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] RubyValue[] parameters);
        /// <summary>
        /// Takes no arguments; used here as the free callback in Allocator and as the mark callback
        /// in RubyInstance.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void RubyDataFunc();
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate RubyValue RubyAllocFunc(RubyValue baseClass);
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate StRetval RubyHashIteratorFunc(RubyValue key, RubyValue value, RubyValue data);

        /// <summary>
        /// These class values stay at their default until Initialize sets them.
        /// </summary>
        public static RubyValue Object { get; private set; }
        public static RubyValue Fixnum { get; private set; }
        public static RubyValue Float { get; private set; }
        public static RubyValue Symbol { get; private set; }
        public static RubyValue NilClass { get; private set; }
        public static RubyValue TrueClass { get; private set; }
        public static RubyValue FalseClass { get; private set; }
        public static RubyValue ExceptionClass { get; private set; }

        /// <summary>
        /// Logs the exception, then raises a Ruby Exception carrying its text. Undefined is
        /// returned only to satisfy the callback's return type.
        /// </summary>
        public static RubyValue RecoverFromException(Exception e)
        {
            LogException(e);
            Do.rb_raise(ExceptionClass, e.ToString());
            return RubyValue.Undefined;
        }

        public static void LogException(Exception e)
        {
            // LogFunc is null until Initialize runs, so logging before that throws
            // NullReferenceException.
            LogFunc(e.ToString());
        }

        /// <summary>
        /// Registers with arity -1, so Ruby passes the argument count, argument array and self to
        /// the callback.
        /// </summary>
        public static RubyValue rb_define_method(this IRubyApi api, RubyValue receiver, string name, RubyFunc method)
        {
            // Wrap function for exception interception
            RubyFunc safeMethod = (c, p, s) => { try { return method(c, p, s); } catch (Exception e) { return RecoverFromException(e); } };
            // The handle is never stored or freed, so the wrapper delegate stays reachable for the
            // life of the process while native code holds its function pointer.
            GCHandle.Alloc(safeMethod);
            return api.rb_define_method(receiver, name, safeMethod, -1);
        }

        /// <summary>
        /// Same wrapping with fixed arity 0; the next three overloads use 1, 2 and 3 to match
        /// RubyFunc1 to RubyFunc3.
        /// </summary>
        public static RubyValue rb_define_method(this IRubyApi api, RubyValue receiver, string name, RubyFunc0 method)
        {
            // Wrap function for exception interception
            RubyFunc0 safeMethod = (p) => { try { return method(p); } catch (Exception e) { return RecoverFromException(e); } };
            GCHandle.Alloc(safeMethod);
            return api.rb_define_method(receiver, name, safeMethod, 0);
        }

        public static RubyValue rb_define_method(this IRubyApi api, RubyValue receiver, string name, RubyFunc1 method)
        {
            // Wrap function for exception interception
            RubyFunc1 safeMethod = (p, a1) => { try { return method(p, a1); } catch (Exception e) { return RecoverFromException(e); } };
            GCHandle.Alloc(safeMethod);
            return api.rb_define_method(receiver, name, safeMethod, 1);
        }

        public static RubyValue rb_define_method(this IRubyApi api, RubyValue receiver, string name, RubyFunc2 method)
        {
            // Wrap function for exception interception
            RubyFunc2 safeMethod = (p, a1, a2) => { try { return method(p, a1, a2); } catch (Exception e) { return RecoverFromException(e); } };
            GCHandle.Alloc(safeMethod);
            return api.rb_define_method(receiver, name, safeMethod, 2);
        }

        public static RubyValue rb_define_method(this IRubyApi api, RubyValue receiver, string name, RubyFunc3 method)
        {
            // Wrap function for exception interception
            RubyFunc3 safeMethod = (p, a1, a2, a3) => { try { return method(p, a1, a2, a3); } catch (Exception e) { return RecoverFromException(e); } };
            GCHandle.Alloc(safeMethod);
            return api.rb_define_method(receiver, name, safeMethod, 3);
        }

        /// <summary>
        /// Defines a module function with arity -1, wrapped and pinned the same way.
        /// </summary>
        public static RubyValue rb_define_module_method(this IRubyApi api, RubyValue receiver, string name, RubyFunc method)
        {
            // Wrap function for exception interception
            RubyFunc safeMethod = (c, p, s) => { try { return method(c, p, s); } catch (Exception e) { return RecoverFromException(e); } };
            GCHandle.Alloc(safeMethod);
            return api.rb_define_module_function(receiver, name, safeMethod, -1);
        }

        /// <summary>
        /// Wraps the allocator the same way, so an exception thrown during allocation is logged and
        /// raised in Ruby.
        /// </summary>
        public static RubyValue rb_define_alloc_func_safe(this IRubyApi api, RubyValue baseClass, RubyAllocFunc allocFunc)
        {
            RubyAllocFunc safeAllocFunc = @class => { try { return allocFunc(@class); } catch (Exception e) { return RecoverFromException(e); } };
            GCHandle.Alloc(safeAllocFunc);
            return api.rb_define_alloc_func(baseClass, safeAllocFunc);
        }

        /// <summary>
        /// Zero to four arguments go to the variadic rb_funcall with an explicit count; a string
        /// passed as id is interned through the implicit RubyId conversion.
        /// </summary>
        public static RubyValue rb_funcallv(this IRubyApi api, RubyValue receiver, RubyId id)
        {
            return api.rb_funcall(receiver, id, 0);
        }

        public static RubyValue rb_funcallv(this IRubyApi api, RubyValue receiver, RubyId id, RubyValue arg0)
        {
            return api.rb_funcall(receiver, id, 1, arg0);
        }

        public static RubyValue rb_funcallv(this IRubyApi api, RubyValue receiver, RubyId id, RubyValue arg0, RubyValue arg1)
        {
            return api.rb_funcall(receiver, id, 2, arg0, arg1);
        }

        public static RubyValue rb_funcallv(this IRubyApi api, RubyValue receiver, RubyId id, RubyValue arg0, RubyValue arg1, RubyValue arg2)
        {
            return api.rb_funcall(receiver, id, 3, arg0, arg1, arg2);
        }

        public static RubyValue rb_funcallv(this IRubyApi api, RubyValue receiver, RubyId id, RubyValue arg0, RubyValue arg1, RubyValue arg2, RubyValue arg3)
        {
            return api.rb_funcall(receiver, id, 4, arg0, arg1, arg2, arg3);
        }

        /// <summary>
        /// Any other count goes through rb_funcall2 with the array; an empty params array calls
        /// with count 0.
        /// </summary>
        public static RubyValue rb_funcallv(this IRubyApi api, RubyValue receiver, RubyId id, params RubyValue[] args)
        {
            return api.rb_funcall2(receiver, id, args.Length, args);
        }

        /// <summary>
        /// Calls the method on the receiver through Do, with any number of arguments.
        /// </summary>
        public static RubyValue rb_funcall(this RubyValue receiver, RubyId id, params RubyValue[] args)
        {
            // Do is null until Initialize has run.
            return Do.rb_funcall2(receiver, id, args.Length, args);
        }

        /// <summary>
        /// rb_block_call without user data: the block gets nil as its data.
        /// </summary>
        public static RubyValue rb_block_call(this IRubyApi api, RubyValue receiver, RubyId id, int numberOfParameters, RubyValue[] parameters, RubyBlockFunc func)
        {
            return api.rb_block_call(receiver, id, numberOfParameters, parameters, func, RubyValue.Nil);
        }

        /// <summary>
        /// Do is assigned first because every later call here, and each string-to-RubyId
        /// conversion, goes through it.
        /// </summary>
        public static void Initialize(IRubyApi api, Action<string> logFunc)
        {
            Do = api;
            LogFunc = logFunc;

            // Interned once and reused for the three class lookups.
            RubyId class_id = "class";
            NilClass = rb_funcallv(Do, RubyValue.Nil, class_id);
            TrueClass = rb_funcallv(Do, RubyValue.True, class_id);
            FalseClass = rb_funcallv(Do, RubyValue.False, class_id);
            // Object is found as the superclass of NilClass, with no constant lookup.
            Object = rb_funcallv(Do, NilClass, "superclass");
            // The remaining classes are read by name as constants of Object.
            Fixnum = Do.rb_const_get(Object, "Fixnum");
            Float = Do.rb_const_get(Object, "Float");
            Symbol = Do.rb_const_get(Object, "Symbol");
            ExceptionClass = Do.rb_const_get(Object, "Exception");
        }
    }
}
