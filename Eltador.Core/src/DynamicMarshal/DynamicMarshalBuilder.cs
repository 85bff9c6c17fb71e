/*
 * Turns a native library into an object that implements a given interface. Create makes a
 * DispatchProxy of that interface whose Invoke loads the library on demand and looks up the export
 * named like the called method. It then wraps that export in a delegate whose type the builder
 * emits once per interface method into its own dynamic module, carrying the method's signature and
 * MarshalAs data. The builder owns the module and the delegate type cache and is shared by every
 * proxy it creates. Each proxy owns one library handle and a cache of bound delegates, which
 * Unload clears.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Eltador.DynamicMarshal
{
    /// <summary>
    /// Binds an interface to the exports of a native library at run time: every interface method
    /// calls the export of the same name, marshalled as the method's signature (and its MarshalAs
    /// attributes) say. The returned object also implements <see cref="IDynamicLoadedLibrary"/>.
    /// </summary>
    public class DynamicMarshalBuilder
    {
        private readonly string _name;
        private readonly ILogger _logger;
        private readonly ModuleBuilder _module;
        /// <summary>
        /// Delegate types are cached per interface method for the builder's lifetime; they are not
        /// tied to a loaded library, so they survive Unload.
        /// </summary>
        private readonly ConcurrentDictionary<MethodInfo, Type> _delegateTypes = new ConcurrentDictionary<MethodInfo, Type>();

        public DynamicMarshalBuilder(string name, ILogger logger)
        {
            _name = name;
            _logger = logger;
            // Run access: the emitted types exist only in memory for this process and are never
            // saved.
            var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName($"{name}.DynamicMarshal"), AssemblyBuilderAccess.Run);
            _module = assembly.DefineDynamicModule($"{name}.DynamicMarshal");
        }

        /// <summary>
        /// Creates the binding without loading the library: it is loaded on the first call (or by
        /// <see cref="IDynamicLoadedLibrary.Load"/>). Dependencies are looked up in
        /// <paramref name="dependencyDirectory"/> when given, else beside the library.
        /// </summary>
        public T Create<T>(string path, string dependencyDirectory = null) where T : class
        {
            if (!typeof(T).IsInterface)
                throw new ArgumentException($"{typeof(T)} is not an interface.");

            // DispatchProxy cannot pass constructor arguments, so the proxy is created first and
            // only then given its builder, path and dependency directory.
            T binding = DispatchProxy.Create<T, DynamicLibraryProxy>();
            var proxy = (DynamicLibraryProxy)(object)binding;
            // The path is made absolute now, against the current directory at creation time, so a
            // later change of the current directory, including the one Load makes, cannot change
            // which file is loaded.
            proxy.Initialize(this, Path.GetFullPath(path), dependencyDirectory);
            return binding;
        }

        /// <summary>
        /// Creates the binding and loads the library at once.
        /// </summary>
        public T Load<T>(string path) where T : class
        {
            T binding = Create<T>(path);
            ((IDynamicLoadedLibrary)binding).Load();
            return binding;
        }

        internal void Log(LogLevel level, string text) => _logger?.Log(level, $"[{_name}] {text}");

        /// <summary>
        /// When threads race, GetOrAdd may run DefineDelegateType more than once for one method;
        /// only one result is kept, and the lock inside keeps the module builder single-threaded.
        /// </summary>
        internal Type GetDelegateType(MethodInfo method) => _delegateTypes.GetOrAdd(method, DefineDelegateType);

        private Type DefineDelegateType(MethodInfo method)
        {
            lock (_module)
            {
                // For IFoo.Bar with an empty cache the type is named "IFoo_Bar_0"; the count tells
                // apart methods whose interface and method names coincide, such as overloads.
                var type = _module.DefineType($"{method.DeclaringType.Name}_{method.Name}_{_delegateTypes.Count}",
                    TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(MulticastDelegate));
                // The delegate is marked for the cdecl calling convention, which applies to every
                // export called through this builder.
                type.SetCustomAttribute(new CustomAttributeBuilder(
                    typeof(UnmanagedFunctionPointerAttribute).GetConstructor(new[] { typeof(CallingConvention) }),
                    new object[] { CallingConvention.Cdecl }));

                // Constructor and Invoke get no body and are flagged Runtime and Managed, because
                // the runtime supplies delegate implementations; (object, IntPtr) is the
                // constructor signature delegate types require.
                var constructor = type.DefineConstructor(MethodAttributes.RTSpecialName | MethodAttributes.HideBySig | MethodAttributes.Public,
                    CallingConventions.Standard, new[] { typeof(object), typeof(IntPtr) });
                constructor.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);

                ParameterInfo[] parameters = method.GetParameters();
                // Invoke mirrors the interface method's return and parameter types, so
                // DynamicInvoke can pass the proxy's argument array unchanged.
                var invoke = type.DefineMethod("Invoke", MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual,
                    method.ReturnType, parameters.Select(p => p.ParameterType).ToArray());
                invoke.SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);

                // Position 0 is the return value; marshalling declared on the interface method's
                // return is carried over to it.
                CopyMarshalling(invoke.DefineParameter(0, ParameterAttributes.Retval, null), method.ReturnParameter);
                for (int i = 0; i < parameters.Length; i++)
                {
                    // Parameter positions start at 1, and only the In and Out flags are taken from
                    // the interface parameter.
                    var attributes = parameters[i].Attributes & (ParameterAttributes.In | ParameterAttributes.Out);
                    CopyMarshalling(invoke.DefineParameter(i + 1, attributes, parameters[i].Name), parameters[i]);
                }

                return type.CreateType();
            }
        }

        private static void CopyMarshalling(ParameterBuilder target, ParameterInfo source)
        {
            var marshalAs = source.GetCustomAttribute<MarshalAsAttribute>();
            if (marshalAs == null)
                return;

            // Metadata keeps only the fields that belong to the unmanaged type; copy those.
            var fields = new List<(string Name, object Value)>();
            switch (marshalAs.Value)
            {
                case UnmanagedType.LPArray:
                    fields.Add((nameof(MarshalAsAttribute.ArraySubType), marshalAs.ArraySubType));
                    // Zero counts as unset and is left out; for example, LPArray with
                    // SizeParamIndex 2 and no SizeConst writes only ArraySubType and
                    // SizeParamIndex = 2.
                    if (marshalAs.SizeParamIndex != 0)
                        fields.Add((nameof(MarshalAsAttribute.SizeParamIndex), marshalAs.SizeParamIndex));
                    if (marshalAs.SizeConst != 0)
                        fields.Add((nameof(MarshalAsAttribute.SizeConst), marshalAs.SizeConst));
                    break;
                case UnmanagedType.ByValArray:
                    fields.Add((nameof(MarshalAsAttribute.ArraySubType), marshalAs.ArraySubType));
                    fields.Add((nameof(MarshalAsAttribute.SizeConst), marshalAs.SizeConst));
                    break;
                case UnmanagedType.ByValTStr:
                    fields.Add((nameof(MarshalAsAttribute.SizeConst), marshalAs.SizeConst));
                    break;
                case UnmanagedType.CustomMarshaler:
                    fields.Add((nameof(MarshalAsAttribute.MarshalTypeRef), marshalAs.MarshalTypeRef));
                    // A null cookie is written as an empty string.
                    fields.Add((nameof(MarshalAsAttribute.MarshalCookie), marshalAs.MarshalCookie ?? string.Empty));
                    break;
            }

            // Rebuilds the attribute from its UnmanagedType constructor argument plus the
            // collected fields; other unmanaged types get the constructor argument alone.
            target.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(MarshalAsAttribute).GetConstructor(new[] { typeof(UnmanagedType) }),
                new object[] { marshalAs.Value },
                fields.Select(f => typeof(MarshalAsAttribute).GetField(f.Name)).ToArray(),
                fields.Select(f => f.Value).ToArray()));
        }
    }

    /// <summary>
    /// The object <see cref="DynamicMarshalBuilder.Create{T}"/> hands out: routes every interface
    /// call to the export of the same name and owns the library handle.
    /// </summary>
    public class DynamicLibraryProxy : DispatchProxy, IDynamicLoadedLibrary
    {
        /// <summary>
        /// Guards the handle during load and unload; binding in Invoke also happens under it.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Bound delegates hold addresses inside the loaded library, so they stay valid only until
        /// Unload.
        /// </summary>
        private readonly ConcurrentDictionary<MethodInfo, Delegate> _bound = new ConcurrentDictionary<MethodInfo, Delegate>();
        private DynamicMarshalBuilder _builder;
        private string _dependencyDirectory;
        private IntPtr _handle;

        public string FilePath { get; private set; }

        public bool IsLoaded => _handle != IntPtr.Zero;

        internal void Initialize(DynamicMarshalBuilder builder, string path, string dependencyDirectory)
        {
            _builder = builder;
            FilePath = path;
            _dependencyDirectory = dependencyDirectory;
        }

        public void Load()
        {
            lock (_sync)
            {
                // Loading twice keeps the existing handle.
                if (_handle != IntPtr.Zero)
                    return;

                if (_dependencyDirectory == null)
                {
                    // An absolute path lets the loader find the library's own dependencies beside it.
                    _handle = NativeLibrary.Load(FilePath);
                }
                else
                {
                    // The caller named another directory for the dependencies: load from there.
                    string previousDirectory = Environment.CurrentDirectory;
                    try
                    {
                        Environment.CurrentDirectory = _dependencyDirectory;
                        _handle = NativeLibrary.Load(FilePath);
                    }
                    finally
                    {
                        // Restored even when NativeLibrary.Load throws; a failed load leaves the
                        // handle zero, so the next call tries again.
                        Environment.CurrentDirectory = previousDirectory;
                    }
                }

                _builder.Log(LogLevel.Information, $"Loaded {FilePath}");
            }
        }

        public void Unload()
        {
            lock (_sync)
            {
                if (_handle == IntPtr.Zero)
                    return;

                // The cached delegates point into the library about to be freed, so they are
                // dropped first; the next call reloads the library and binds again.
                _bound.Clear();
                NativeLibrary.Free(_handle);
                _handle = IntPtr.Zero;
                _builder.Log(LogLevel.Information, $"Unloaded {FilePath}");
            }
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Delegate function;
            // Monitor locks are reentrant, so Load taking _sync again here does not block; holding
            // the lock over both steps keeps Unload from freeing the library between loading and
            // binding.
            lock (_sync)
            {
                Load();
                function = _bound.GetOrAdd(targetMethod, Bind);
            }

            // The native call itself runs outside the lock, so calls from several threads can run
            // at the same time.
            try
            {
                return function.DynamicInvoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // Rethrows the native call's exception with its original stack instead of the
                // reflection wrapper; the throw after it only satisfies the compiler and is never
                // reached.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private Delegate Bind(MethodInfo method)
        {
            // The export is looked up by the exact method name, so a missing export throws
            // EntryPointNotFoundException on the first call of that method, not when the library
            // loads.
            if (!NativeLibrary.TryGetExport(_handle, method.Name, out IntPtr address))
                throw new EntryPointNotFoundException($"Unable to find an entry point named '{method.Name}' in '{FilePath}'.");

            return Marshal.GetDelegateForFunctionPointer(address, _builder.GetDelegateType(method));
        }
    }
}
