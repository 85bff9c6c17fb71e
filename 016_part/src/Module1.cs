/*
 * Holds the static members of a module that mixes native and managed code around spreadsheet data.
 * It declares the native functions the managed code calls into: runtime startup and exit hooks,
 * iostream, locale and character-conversion helpers, C file and heap routines, and the xlnt
 * workbook, worksheet, cell and style API. It also implements small members in C#. Every typed
 * Allocate helper follows one rule: reject a count whose byte size would wrap, return null for
 * zero bytes, use @new below 4096 bytes and aqz from 4096 up. Module load goes through
 * InitializeModule, which counts the module in aht inside a constrained finally and undoes that
 * count through Cleanup if a step fails. Unload goes through OnDomainUnload, which is guarded so
 * only one call acts, and shared state also includes a reference-counted lock object and two
 * encoded at-exit tables of 32 pointer slots.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;
using System.Resources;

internal unsafe partial class Module1
{
    /// <summary>
    /// Set to 1 by the first OnDomainUnload call that passes its guard, through
    /// Interlocked.Exchange, so every later call sees 1 and does nothing; ResetUnloadStarted puts
    /// it back to 0. FixedAddressValueType keeps each of these statics at one address for the life
    /// of the domain, so native code can keep pointers to them.
    /// </summary>
    [FixedAddressValueType]
    internal static int unloadStarted;

    /// <summary>
    /// Progress marker for one startup stage; this field and the three other stage fields start at
    /// MC_NotStarted and are returned to it by their Reset methods.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress firstStageProgress;

    [FixedAddressValueType]
    internal static b.Progress secondStageProgress;

    /// <summary>
    /// OnDomainUnload does its work only while this is nonzero; ResetModuleInitialized sets it to
    /// 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int moduleInitialized;

    /// <summary>
    /// Cleared by ResetInitFlag; no other member here reads it.
    /// </summary>
    [FixedAddressValueType]
    internal static bool initFlag;

    [FixedAddressValueType]
    internal static b.Progress thirdStageProgress;

    [FixedAddressValueType]
    internal static b.Progress fourthStageProgress;

    /// <summary>
    /// End marker of the app-domain exit table. _initatexit_app_domain sets it equal to the begin
    /// pointer, so begin equal to end means the table holds no entries yet.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void> *__onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value for the lock object; null means no handle is stored, and GetLockHandle
    /// then returns null. SetLockObject clears it before passing the new object to bbo.
    /// </summary>
    [FixedAddressValueType]
    internal static void *lockHandle;

    /// <summary>
    /// Count of AddLockReference calls not yet matched by ReleaseLockReference. It is changed with
    /// plain ++ and --, not Interlocked operations, so callers must serialize these calls
    /// themselves.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Capacity of the app-domain exit table in entries, set to 32 to match the 256-byte block at 8
    /// bytes per pointer.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Start of the app-domain exit table, stored in EncodePointer form; it has to go through
    /// DecodePointer before it can be used as an address.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void> *__onexitbegin_app_domain;

    /// <summary>
    /// Windows pointer encoding: EncodePointer combines a pointer with a per-process value and
    /// DecodePointer reverses that, so a stored value is only usable as an address after decoding
    /// in the same process.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer", CallingConvention = CallingConvention.StdCall)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Both at-exit initializers use this to store the start of their newly allocated table in
    /// encoded form.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer", CallingConvention = CallingConvention.StdCall)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern void* EncodePointer(void* _Ptr);

    /// <summary>
    /// The bodies of these Unmanaged externs are native code in the same image. Construct takes the
    /// storage to build in and returns a pointer of the same type; Destroy tears the object down
    /// and is not given a size, so it does not release the storage itself.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.bg* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.bg* Construct(layout.@extension.bg* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.bh* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.bh* Construct(layout.@extension.bh* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.bj* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.bj* Construct(layout.@extension.bj* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.bk* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.bk* Construct(layout.@extension.bk* p0);

    /// <summary>
    /// From here the DllImport declarations cover C and C++ runtime services: stream state, stream
    /// buffers and locale facets, C++ exception bookkeeping, memory, opening and closing files,
    /// character conversion and the _Lockit lock.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void IosClear(std.bt* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void IosSetState(std.bt* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    /// <summary>
    /// The seven-argument form passes six pointer slots and counts to the buffer p0; the
    /// one-argument overload takes only the buffer.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void InitBuffer(std.av* p0, sbyte** p1, sbyte** p2, [Out] int* p3, sbyte** p4, sbyte** p5, [Out] int* p6);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void InitBuffer(std.av* p0);

    /// <summary>
    /// Locale access: GetLocale fills the caller's locale slot p1, and GetCategoryFacet returns an
    /// id and writes a facet pointer through p0.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.locale* GetLocale(std.av* p0, std.locale* p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern ulong GetCategoryFacet(std.locale.facet** p0, std.locale* p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void AddFacet(std.locale._Locimp* p0, std.locale.facet* p1, ulong p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.locale._Locimp* Construct(std.locale._Locimp* p0);

    /// <summary>
    /// Native C++ exception support used when exceptions travel through these frames: register an
    /// exception object, query its size, detect a rethrow, filter, and unregister.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxDetectRethrow(void* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.du* Construct(std.du* p0, sbyte* p1);

    /// <summary>
    /// C heap allocation; free is declared further down.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* calloc(ulong p0, ulong p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void RaiseNativeError();

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern _iobuf* OpenFile(char* p0, int p1, int p2);

    /// <summary>
    /// ConvertIn and ConvertOut mirror each other: ConvertIn reads bytes (sbyte) and writes 16-bit
    /// chars, ConvertOut reads chars and writes bytes. Each takes a conversion state, an input
    /// range and an output range, and writes back through out parameters where input and output
    /// stopped.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int ConvertIn(std.dy* p0, _Mbstatet* p1, sbyte* p2, sbyte* p3, sbyte** p4, [Out] char* p5, char* p6, [Out] char** p7);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.dy* Construct(std.dy* p0, ulong p1);

    /// <summary>
    /// Returns an int and writes the addresses of the C stream's internal buffer pointers and count
    /// through its three out parameters.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int _get_stream_buffer_pointers(_iobuf* p0, [Out] sbyte*** p1, [Out] sbyte*** p2, [Out] int** p3);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool AlwaysNoConversion(std.codecvt_base* p0);

    /// <summary>
    /// The int-argument Construct and the matching Destroy bracket a region held under a _Lockit.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std._Lockit* Construct(std._Lockit* p0, int p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Destroy(std._Lockit* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern ulong GetId(std.locale.id* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.locale._Locimp* GetGlobalLocale();

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern _Cvtvec* GetConversionVector(std._Locinfo* p0, _Cvtvec* p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.locale._Locimp* InitLocale([MarshalAs(UnmanagedType.U1)] bool p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Destroy(std.dy* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsGood(std.ios_base* p0);

    /// <summary>
    /// Declared with 64-bit byte counts, like calloc and fwrite here.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* memmove(void* p0, void* p1, ulong p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ReleaseName(sbyte* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(ulong p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Deallocate(void* p0, ulong p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p0, ulong p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.bl* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.bl* Construct(layout.@extension.bl* p0);

    /// <summary>
    /// Stream calls on std.eo take a long offset and an int argument; each returns a std.eo
    /// pointer.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.eo* Seek(std.eo* p0, long p1, int p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.eo* SeekRelative(std.eo* p0, long p1, int p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.eo* Output(std.eo* p0, sbyte* p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int Output(std.eo* p0);

    /// <summary>
    /// The stream Construct overloads each receive the std.av buffer they are built on.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.ey* Construct(std.ey* p0, std.av* p1, int p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.eo* Construct(std.eo* p0, std.av* p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.bt* Construct(std.bt* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.av* GetBuffer(std.bt* p0);

    /// <summary>
    /// The three-pointer setters take three pointers into one character area; the two-pointer
    /// SetPutArea overload below takes two.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void SetPutArea(std.av* p0, sbyte* p1, sbyte* p2, sbyte* p3);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* GetAreaStart(std.av* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void SetGetArea(std.av* p0, sbyte* p1, sbyte* p2, sbyte* p3);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* GetAreaNext(std.av* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* GetAreaEnd(std.av* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool PrepareOutput(std.eo* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void SetPutArea(std.av* p0, sbyte* p1, sbyte* p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.av* Construct(std.av* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int Unshift(std.bm* p0, _Mbstatet* p1, sbyte* p2, sbyte* p3, [Out] sbyte** p4);

    /// <summary>
    /// Buffer reading and writing: Underflow and ReadNext return int, ReadMany and WriteMany move
    /// up to p2 bytes and return a long count.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int Underflow(std.av* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ReleaseBuffer(sbyte* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int fclose(_iobuf* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int ReadNext(std.av* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int Sync(std.av* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern long ReadMany(std.av* p0, sbyte* p1, long p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern ulong fwrite(void* p0, ulong p1, ulong p2, _iobuf* p3);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern long WriteMany(std.av* p0, sbyte* p1, long p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Destroy(std.eo* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Destroy(std.ey* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Destroy(std.av* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* PutAreaNext(std.av* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Destroy(std.bt* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsFail(std.ios_base* p0);

    /// <summary>
    /// Native constructors and destructors for the layout.@extension base types. The layout.excel
    /// Destroy overloads further down reuse them through pointer casts.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.ff* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.ff* Construct(layout.@extension.ff* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.fg* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.fg* Construct(layout.@extension.fg* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.fh* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.fh* Construct(layout.@extension.fh* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.fi* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.fi* Construct(layout.@extension.fi* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.fj* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.fj* Construct(layout.@extension.fj* p0);

    /// <summary>
    /// See ConvertIn: this is the char-to-byte direction with the same argument order.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int ConvertOut(std.dy* p0, _Mbstatet* p1, char* p2, char* p3, [Out] char** p4, sbyte* p5, sbyte* p6, [Out] sbyte** p7);

    /// <summary>
    /// Locale information readers; the _Locinfo object must be built with the sbyte* Construct
    /// below and released with its Destroy.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern lconv* GetLconv(std._Locinfo* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* GetDayNames(std._Locinfo* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern sbyte* GetMonthNames(std._Locinfo* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std._Locinfo* Construct(std._Locinfo* p0, sbyte* p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Destroy(std._Locinfo* p0);

    /// <summary>
    /// xlnt API. Iteration uses begin and end iterators, compared with AreEqual, moved with Advance
    /// and read with Current. Calls that return an object take the caller's output slot as their
    /// last pointer argument and return a pointer of that type.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetRow(xlnt.cell* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ulong CellCount(xlnt.cell_vector* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.column_t* GetColumn(xlnt.cell* p0, xlnt.column_t* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.cell* GetCellAt(xlnt.cell_vector* p0, xlnt.cell* p1, ulong p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.bb* ToText(xlnt.cell* p0, std.bb* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ulong VectorLength(xlnt.cell_vector* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.bb* ToText(xlnt.range_reference* p0, std.bb* p1);

    /// <summary>
    /// Worksheet queries: merged ranges into a std.fd slot, title into a std.bb slot, and highest
    /// row and column.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.fd* GetMergedRanges(xlnt.worksheet* p0, std.fd* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.bb* GetTitle(xlnt.worksheet* p0, std.bb* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.cell_vector* Current(xlnt.range_iterator* p0, xlnt.cell_vector* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool AreEqual(xlnt.range_iterator* p0, xlnt.range_iterator* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.range_iterator* Advance(xlnt.range_iterator* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.range_iterator* RowsBegin(xlnt.worksheet* p0, xlnt.range_iterator* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.range_iterator* RowsEnd(xlnt.worksheet* p0, xlnt.range_iterator* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool AreEqual(xlnt.column_t* p0, xlnt.column_t* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.column_t* PostIncrement(xlnt.column_t* p0, xlnt.column_t* p1, int p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.column_t* Construct(xlnt.column_t* p0, uint p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.column_t* GetHighestColumn(xlnt.worksheet* p0, xlnt.column_t* p1);

    /// <summary>
    /// Returns a bool and writes a column index through its out parameter.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ToIndex(xlnt.column_t* p0, [Out] uint* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetHighestRow(xlnt.worksheet* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.worksheet* Current(xlnt.worksheet_iterator* p0, xlnt.worksheet* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.worksheet_iterator* Advance(xlnt.worksheet_iterator* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.worksheet_iterator* SheetsBegin(xlnt.workbook* p0, xlnt.worksheet_iterator* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.worksheet_iterator* SheetsEnd(xlnt.workbook* p0, xlnt.worksheet_iterator* p1);

    /// <summary>
    /// Loads a workbook from a std.eo stream and reports the outcome as a bool; the workbook must
    /// first be built with Construct and later released with Destroy.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool Load(xlnt.workbook* p0, std.eo* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.locale* GetLocale(xlnt.workbook* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(xlnt.workbook* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.workbook* Construct(xlnt.workbook* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int GetLocaleInfoEx(char* p0, uint p1, char* p2, int p3);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void free(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.column_t* Construct(xlnt.column_t* p0, xlnt.column_t* p1);

    /// <summary>
    /// Column and row properties each come as a Has/Get pair keyed by column object or row number.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.column_properties* GetColumnProperties(xlnt.worksheet* p0, xlnt.column_t* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool HasColumnProperties(xlnt.worksheet* p0, xlnt.column_t* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.worksheet_properties* GetSheetProperties(xlnt.worksheet* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.row_properties* GetRowProperties(xlnt.worksheet* p0, uint p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool HasRowProperties(xlnt.worksheet* p0, uint p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.worksheet* Construct(xlnt.worksheet* p0, xlnt.worksheet* p1);

    /// <summary>
    /// Style readers: a cell gives its fill, then the pattern fill, then the foreground. A cell
    /// also gives its alignment and its font, with name, size, bold, italic, underline and color.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.experimental.fc* GetForeground(xlnt.pattern_fill* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.pattern_fill* GetPatternFill(xlnt.fill* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.pattern_fill.type GetPatternType(xlnt.pattern_fill* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.fill.type GetFillType(xlnt.fill* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.fill* GetFill(xlnt.cell* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.vertical_alignment GetVertical(xlnt.alignment* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.cell_type GetDataType(xlnt.cell* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.alignment* GetAlignment(xlnt.cell* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.horizontal_alignment GetHorizontal(xlnt.alignment* p0);

    /// <summary>
    /// Resolves a color against a workbook, writes a uint through its out parameter and returns a
    /// bool.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool TryGetRgb(xlnt.color* p0, xlnt.workbook* p1, [Out] uint* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.color* GetColor(xlnt.font* p0, xlnt.color* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.font.underline_style GetUnderline(xlnt.font* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsBold(xlnt.font* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsItalic(xlnt.font* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ulong GetSize(xlnt.font* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.bb* GetName(xlnt.font* p0, std.bb* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.font* GetFont(xlnt.cell* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xlnt.column_t* Assign(xlnt.column_t* p0, xlnt.column_t* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool AreEqual(xlnt.worksheet_iterator* p0, xlnt.worksheet_iterator* p1);

    /// <summary>
    /// Locale facet lifetime: Construct takes a ulong argument and must be paired with Destroy.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Destroy(std.locale.facet* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.locale.facet* Construct(std.locale.facet* p0, ulong p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.gm* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.gm* Construct(layout.@extension.gm* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.ex* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.ex* Construct(layout.@extension.ex* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Destroy(layout.@extension.gb* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern layout.@extension.gb* Construct(layout.@extension.gb* p0);

    /// <summary>
    /// Exception frame helpers, plus terminate and abort, which end the process.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void** __current_exception_context();

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void terminate();

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void** __current_exception();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();

    /// <summary>
    /// _cexit is called by OnDomainExit, but only while ahv is set.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _cexit();

    /// <summary>
    /// Windows Sleep, with the wait in milliseconds.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Sleep(uint p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void abort();

    /// <summary>
    /// Runtime startup hooks: initialize the stack-protection cookie, then lock, unlock, wait and
    /// notify for one-time initialization that other threads may be waiting on.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_wait(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_notify();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_unlock();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_lock();

    /// <summary>
    /// The std.ax conversion type gives fixed answers: encoding 0, maximum length 6, and
    /// AlwaysNoConversion false. Only the length query does real work, through amy.
    /// </summary>
    internal static int CodecvtEncoding(std.ax* p)
    {
        return 0;
    }

    internal static int CodecvtMaxLength(std.ax* p)
    {
        return 6;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AlwaysNoConversion(std.ax* p)
    {
        return false;
    }

    /// <summary>
    /// Passes every argument unchanged to amy and returns its result as is.
    /// </summary>
    internal static int CodecvtLength(std.ax* p, _Mbstatet* _State, sbyte* _First1, sbyte* _Last1, ulong _Count)
    {
        return amy(p, _State, _First1, _Last1, _Count);
    }

    /// <summary>
    /// Produces no output: the stop position is set to the start of the output range, so zero bytes
    /// count as written, and the constant 3 is returned for any input.
    /// </summary>
    internal static int Unshift(std.ax* p, _Mbstatet* _State, sbyte* _First2, sbyte* _Last2, sbyte** _Mid2)
    {
        *_Mid2 = _First2;
        return 3;
    }

    /// <summary>
    /// Each of these Destroy overloads forwards to one helper: amg, amh, ami or amj.
    /// </summary>
    internal static void Destroy(std.be* p)
    {
        amg(p);
    }

    internal static void Destroy(std.ao* p)
    {
        amh(p);
    }

    internal static void Destroy(std.bf* p)
    {
        ami(p);
    }

    internal static void Destroy(std.bi* p)
    {
        amj(p);
    }

    internal static layout.@extension.aq* Allocate(std.bn* p, ulong _Count)
    {
        if (_Count > 1152921504606846975uL)
        {
            aqy();
        }
        ulong num = _Count * 16uL;
        // Three-way choice on the byte count: 0 returns null with no allocation, 1 to 4095 bytes
        // go to @new, and 4096 and above go to aqz.
        void* result = ((num < 4096) ? ((num != 0) ? @new(num) : null) : aqz(num));
        return (layout.@extension.aq*)result;
    }

    internal static std.bb* Allocate(std.bo* p, ulong _Count)
    {
        if (_Count > 576460752303423487uL)
        {
            aqy();
        }
        ulong num = _Count * 32uL;
        void* result = ((num < 4096) ? ((num != 0) ? @new(num) : null) : aqz(num));
        return (std.bb*)result;
    }

    internal static layout.@extension.ba* Allocate(std.bp* p, ulong _Count)
    {
        if (_Count > 1152921504606846975uL)
        {
            aqy();
        }
        ulong num = _Count * 16uL;
        void* result = ((num < 4096) ? ((num != 0) ? @new(num) : null) : aqz(num));
        return (layout.@extension.ba*)result;
    }

    internal static layout.@extension.ay* Allocate(std.bq* p, ulong _Count)
    {
        if (_Count > 1152921504606846975uL)
        {
            aqy();
        }
        ulong num = _Count * 16uL;
        void* result = ((num < 4096) ? ((num != 0) ? @new(num) : null) : aqz(num));
        return (layout.@extension.ay*)result;
    }

    internal static layout.@extension.az* Allocate(std.br* p, ulong _Count)
    {
        if (_Count > 1152921504606846975uL)
        {
            aqy();
        }
        ulong num = _Count * 16uL;
        void* result = ((num < 4096) ? ((num != 0) ? @new(num) : null) : aqz(num));
        return (layout.@extension.az*)result;
    }

    /// <summary>
    /// Returns the fixed value 9223372036854775806, one less than long.MaxValue, whatever p is.
    /// </summary>
    internal static ulong MaxSize(std.aw* p)
    {
        return 9223372036854775806uL;
    }

    internal static char* Allocate(std.bu* p, ulong _Count)
    {
        if (_Count > 9223372036854775807uL)
        {
            aqy();
        }
        ulong num = _Count * 2uL;
        void* result = ((num < 4096) ? ((num != 0) ? @new(num) : null) : aqz(num));
        return (char*)result;
    }

    /// <summary>
    /// Destroy has an empty body for these types, so calling it changes nothing.
    /// </summary>
    internal static void Destroy(std.dw._Bxty* p)
    {
    }

    internal static void Destroy(std.ei* p)
    {
    }

    /// <summary>
    /// Returns long.MaxValue for std.bb, whatever p is.
    /// </summary>
    internal static ulong MaxSize(std.bb* p)
    {
        return 9223372036854775807uL;
    }

    /// <summary>
    /// Placement delete with an empty body: neither pointer is freed or changed.
    /// </summary>
    internal static void delete(void* pointer, void* place, c.__clr_placement_new_t tag)
    {
    }

    internal static void Destroy(std.bv._Bxty* p)
    {
    }

    internal static void Destroy(std.en* p)
    {
    }

    /// <summary>
    /// The CSV table representation reports no formatting; the ExcelTableRep overload below reports
    /// true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasFormatting(layout.excel.CSVTableRep* p)
    {
        return false;
    }

    /// <summary>
    /// Destroying a sentry passes its address to asu as the sentry's base type.
    /// </summary>
    internal static void Destroy(std.eo.sentry* p)
    {
        asu((std.eo._Sentry_base*)p);
    }

    /// <summary>
    /// Rebuilds a mode bitmask. If the value-1 bit is clear, 4 is added; if the value-2 bit is
    /// clear, 2 is added; the value-8 bit passes through as 8; the value-4 bit becomes 16. For
    /// example, _Mode 1 gives 2, _Mode 3 gives 0, _Mode 0 gives 6, and _Mode 13 (1+4+8) gives
    /// 2|8|16 = 26.
    /// </summary>
    internal static int ConvertMode(int _Mode)
    {
        int num = 0;
        // The first two tests are inverted: a bit that is absent in _Mode sets an output bit,
        // while the last two tests copy present bits.
        if ((_Mode & 1) == 0)
        {
            num |= 4;
        }
        if ((_Mode & 2) == 0)
        {
            num |= 2;
        }
        if ((_Mode & 8) != 0)
        {
            num |= 8;
        }
        if ((_Mode & 4) != 0)
        {
            num |= 0x10;
        }
        return num;
    }

    /// <summary>
    /// Negates the AreEqual extern, so two iterators at the same position give false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AreNotEqual(xlnt.worksheet_iterator* p, xlnt.worksheet_iterator* comparand)
    {
        return (byte)((!AreEqual(p, comparand)) ? 1 : 0) != 0;
    }

    /// <summary>
    /// These overloads treat the layout.excel object as its layout.@extension counterpart and run
    /// that type's native destructor. This relies on the base data starting at the same address as
    /// the derived object.
    /// </summary>
    internal static void Destroy(layout.excel.CellProperty.ParagraphStyle* p)
    {
        Destroy((layout.@extension.fh*)p);
    }

    internal static void Destroy(layout.excel.RowProperty* p)
    {
        Destroy((layout.@extension.fg*)p);
    }

    internal static void Destroy(layout.excel.ColumnProperty* p)
    {
        Destroy((layout.@extension.ff*)p);
    }

    /// <summary>
    /// A NumberFacet is destroyed by passing it to axh as a std.fl.
    /// </summary>
    internal static void Destroy(layout.excel.NumberFacet* p)
    {
        axh((std.fl*)p);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasFormatting(layout.excel.ExcelTableRep* p)
    {
        return true;
    }

    /// <summary>
    /// std.fd and std.fe are destroyed by awe and awf; neither is given a size.
    /// </summary>
    internal static void Destroy(std.fd* p)
    {
        awe(p);
    }

    internal static void Destroy(std.fe* p)
    {
        awf(p);
    }

    /// <summary>
    /// DestroyRange has an empty body, so the elements in [_First, _Last) are left untouched.
    /// </summary>
    internal static void DestroyRange(std.fe* p, xlnt.cell_vector* _First, xlnt.cell_vector* _Last)
    {
    }

    internal static void Destroy(std.experimental.fn* p)
    {
    }

    internal static xlnt.cell_vector* Allocate(std.fm* p, ulong _Count)
    {
        if (_Count > 461168601842738790uL)
        {
            aqy();
        }
        ulong num = _Count * 40uL;
        void* result = ((num < 4096) ? ((num != 0) ? @new(num) : null) : aqz(num));
        return (xlnt.cell_vector*)result;
    }

    internal static void Destroy(std.fp* p)
    {
    }

    /// <summary>
    /// A second placement delete with an empty body, taking the d tag type instead of c.
    /// </summary>
    internal static void delete(void* pointer, void* place, d.__clr_placement_new_t tag)
    {
    }

    internal static layout.@extension.Extension* initialize(layout.@extension.ExtensionHost* host)
    {
        layout.excel.Extension* ptr = (layout.excel.Extension*)@new(16uL);
        // flag becomes true only after axy returns. If axy throws, the finally frees the 16 bytes
        // and the exception continues to the caller; on success the finally keeps the object.
        bool flag = false;
        layout.excel.Extension* result;
        try
        {
            // A null from @new skips construction and makes the method return null rather than
            // throw here.
            result = (ptr != null) ? axy(ptr, host) : null;
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete(ptr, 16uL);
            }
        }
        return (layout.@extension.Extension*)result;
    }

    /// <summary>
    /// This extension offers no exporter; the result is null for any p.
    /// </summary>
    internal static layout.@extension.Exporter* GetExporter(layout.excel.Extension* p)
    {
        return null;
    }

    internal static void Destroy(layout.excel.DataProviderFactory.StubDataProvider* p)
    {
        Destroy((layout.@extension.ex*)p);
    }

    /// <summary>
    /// Destroys a std.gf by passing its address to ayu twice, once as a std.go and once as a
    /// std.gp.
    /// </summary>
    internal static void Destroy(std.gf* p)
    {
        ayu((std.go*)p, (std.gp*)p);
    }

    internal static void Destroy(layout.excel.Extension* p)
    {
        Destroy((layout.@extension.gb*)p);
    }

    /// <summary>
    /// Stores the node pointer in the first 8 bytes of p; _Plist is accepted but not stored.
    /// </summary>
    internal static std.gk* Construct(std.gk* p, std.gn* _Pnode, std.go* _Plist)
    {
        *(long*)p = (long)_Pnode;
        return p;
    }

    /// <summary>
    /// Writes the value returned by ayx into the first 8 bytes of p, reading p as a std.gp.
    /// </summary>
    internal static void InitHead(std.gl* p)
    {
        *(long*)p = ayx((std.gp*)p);
    }

    internal static std.gn* Allocate(std.gp* p, ulong _Count)
    {
        if (_Count > 230584300921369395uL)
        {
            aqy();
        }
        ulong num = _Count * 80uL;
        void* result = ((num < 4096) ? ((num != 0) ? @new(num) : null) : aqz(num));
        return (std.gn*)result;
    }

    /// <summary>
    /// A std.gx is destroyed by passing it to azg as a std.gw.
    /// </summary>
    internal static void Destroy(std.gx* p)
    {
        azg((std.gw*)p);
    }

    /// <summary>
    /// The self-assignment check means arh and aqh never receive the same object as target and
    /// source; in every case p is returned so calls can chain.
    /// </summary>
    internal static std.bb* Assign(std.bb* p, std.bb* _Right)
    {
        if (p != _Right)
        {
            arh(p);
            aqh(p, _Right);
        }
        return p;
    }

    /// <summary>
    /// Registers azx with _atexit_m, the table that _initatexit_m sets up.
    /// </summary>
    internal static void RegisterAtExit()
    {
        _atexit_m(&azx);
    }

    /// <summary>
    /// Always throws. It keeps both the exception that stopped the load and the one raised during
    /// cleanup; nestedException is null when the cleanup failure was not an Exception.
    /// </summary>
    internal static void ThrowNestedLoadError(Exception innerException, Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Both ThrowLoadError overloads always throw ModuleLoadException; this one has no inner
    /// exception, the next keeps the cause.
    /// </summary>
    internal static void ThrowLoadError(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }

    internal static void ThrowLoadError(string errorMessage, Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds handler to the ModuleUninitializer list; RegisterUnloadEvents uses this to hook
    /// OnDomainUnload.
    /// </summary>
    internal static void RegisterUnloadHandler(EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Returns false when the native DllMain reason is 0 or 1 and true for every other value,
    /// including values outside the usual range.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        return (byte)((__scrt_native_dllmain_reason) switch
        {
            0 => 0,
            1 => 0,
            _ => 1,
        }) != 0;
    }

    /// <summary>
    /// The cookie is ignored. The call keeps a boxed int.MaxValue alive and returns 0 every time.
    /// </summary>
    [SecuritySafeCritical]
    internal static int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True in two cases: bah() holds and ahs is false, or bai() holds, ahy is false and native
    /// startup is still not initialized. OnDomainExit clears ahs and ahy, which makes both cases
    /// possible again.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldInitialize()
    {
        return (byte)(((bah() && !ahs) || (bai() && !ahy && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_not_initialized)) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Reports ahq without changing it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInitialized()
    {
        return ahq;
    }

    /// <summary>
    /// Each Reset helper puts one piece of startup state back to its starting value: 0, false or
    /// MC_NotStarted.
    /// </summary>
    internal static void ResetModuleInitialized()
    {
        moduleInitialized = 0;
    }

    internal static void ResetUnloadStarted()
    {
        unloadStarted = 0;
    }

    internal static void ResetInitFlag()
    {
        initFlag = false;
    }

    internal static void ResetThirdStageProgress()
    {
        thirdStageProgress = b.Progress.MC_NotStarted;
    }

    internal static void ResetFirstStageProgress()
    {
        firstStageProgress = b.Progress.MC_NotStarted;
    }

    internal static void ResetFourthStageProgress()
    {
        fourthStageProgress = b.Progress.MC_NotStarted;
    }

    internal static void ResetSecondStageProgress()
    {
        secondStageProgress = b.Progress.MC_NotStarted;
    }

    /// <summary>
    /// Stores the error text in p's handle before calling bal, so a failure reported later through
    /// GetHandleTarget carries this message.
    /// </summary>
    [SecuritySafeCritical]
    internal static void InitializeDefaultDomain(b.LanguageSupport* p)
    {
        SetHandleTarget((ha*)p, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        bal();
    }

    /// <summary>
    /// Same pattern: the message is set first, then OnDomainUnload is registered, so a failure
    /// during registration is reported with this text.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RegisterUnloadEvents(b.LanguageSupport* p)
    {
        SetHandleTarget((ha*)p, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUnloadHandler(OnDomainUnload);
    }

    /// <summary>
    /// Shared by OnDomainUnload and Cleanup; it runs after aht is decremented and before bbc is
    /// considered.
    /// </summary>
    [SecurityCritical]
    internal static void InvokeAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit steps in a fixed order. It calls _exit_callback and clears ahs; only if ahv is
    /// set does it call _cexit, mark native startup as not initialized and clear ahv. ahy is
    /// cleared in every case, and the result is 0 with the cookie unused.
    /// </summary>
    [SecurityCritical]
    internal static int OnDomainExit(void* cookie)
    {
        _exit_callback();
        ahs = false;
        if (ahv)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_not_initialized;
            ahv = false;
        }
        ahy = false;
        return 0;
    }

    /// <summary>
    /// Unload event handler; its body runs at most once while the module is marked initialized.
    /// </summary>
    [PrePrepareMethod]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnDomainUnload(object sender, EventArgs e)
    {
        // Interlocked.Exchange returns the old value, so only the caller that sees 0 goes on;
        // repeated or concurrent unload events skip the body.
        if (moduleInitialized != 0 && Interlocked.Exchange(ref unloadStarted, 1) == 0)
        {
            // aht is decremented before the exit callbacks, but the result is used only
            // afterwards. bbc runs only when this call brought aht to 0, for example from 1 to 0
            // but not from 2 to 1.
            bool num = Interlocked.Decrement(ref aht) == 0;
            InvokeAppExitCallback();
            if (num)
            {
                bbc();
            }
        }
    }

    /// <summary>
    /// Undoes InitializeModule's increment of aht after a failed load. The steps match
    /// OnDomainUnload, without its once-only guard.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void Cleanup(b.LanguageSupport* p, Exception innerException)
    {
        try
        {
            bool num = Interlocked.Decrement(ref aht) == 0;
            InvokeAppExitCallback();
            if (num)
            {
                bbc();
            }
        }
        catch (Exception nestedException)
        {
            // A failure during cleanup replaces the original error with a nested load exception
            // that carries both errors.
            ThrowNestedLoadError(innerException, nestedException);
        }
        catch
        {
            // Catches throws that are not Exception objects; with no object to pass, the nested
            // argument is null.
            ThrowNestedLoadError(innerException, null);
        }
    }

    /// <summary>
    /// LanguageSupport lifetime: Construct allocates an empty GC handle in the first 8 bytes of p
    /// and Destroy frees it. SetHandleTarget and GetHandleTarget are only valid between the two.
    /// </summary>
    [SecurityCritical]
    internal static b.LanguageSupport* Construct(b.LanguageSupport* p)
    {
        CreateHandle((ha*)p);
        return p;
    }

    [SecurityCritical]
    internal static void Destroy(b.LanguageSupport* p)
    {
        FreeHandle((ha*)p);
    }

    /// <summary>
    /// Load sequence: set the generic message, count the module in aht, then run baz. On any
    /// failure, decrement aht if it was counted, then throw a load error with the current message.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static void InitializeModule(b.LanguageSupport* p)
    {
        bool flag = false;
        // Prepares the constrained region before the outer try, so its handlers can run without
        // first having to prepare code.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleTarget((ha*)p, "The C++ module failed to load.\n");
            // The increment sits in the finally of an empty try inside a constrained region, so a
            // thread abort cannot land between the increment and setting flag. flag therefore
            // tells the catch blocks whether Cleanup must take the count back.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref aht);
                flag = true;
            }
            // Any exception from baz reaches the catch blocks below with flag already true.
            baz(p);
        }
        catch (Exception ex)
        {
            if (flag)
            {
                // Cleanup runs before ThrowLoadError, because ThrowLoadError always throws and
                // anything after it would be skipped.
                Cleanup(p, ex);
            }
            // Reports with whatever message is stored in p's handle at this point; steps run after
            // this method set its message may have replaced it.
            ThrowLoadError(GetHandleTarget((ha*)p), ex);
        }
        catch
        {
            if (flag)
            {
                Cleanup(p, null);
            }
            ThrowLoadError(GetHandleTarget((ha*)p), null);
        }
    }

    /// <summary>
    /// Reads the 8-byte handle value stored by CreateHandle and casts the handle's target to
    /// string; a null target gives null.
    /// </summary>
    [SecuritySafeCritical]
    internal static string GetHandleTarget(ha* p)
    {
        IntPtr value = new IntPtr(*(long*)p);
        return (string)((GCHandle)value).Target;
    }

    /// <summary>
    /// Replaces the handle's target in place and returns p for chaining; p must hold a live handle
    /// from CreateHandle.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static ha* SetHandleTarget(ha* p, string t)
    {
        IntPtr value = new IntPtr(*(long*)p);
        GCHandle handle = (GCHandle)value;
        handle.Target = t;
        return p;
    }

    /// <summary>
    /// Frees the handle, then zeroes the slot so p no longer holds the freed value.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void FreeHandle(ha* p)
    {
        IntPtr value = new IntPtr(*(long*)p);
        ((GCHandle)value).Free();
        *(long*)p = 0;
    }

    /// <summary>
    /// GCHandle.Alloc(null) creates a normal handle with no target; its value goes into the first 8
    /// bytes of p.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static ha* CreateHandle(ha* p)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(long*)p = (long)intPtr.ToPointer();
        return p;
    }

    /// <summary>
    /// Returns the GCHandle rebuilt from lockHandle, boxed as a ValueType, or null when no handle
    /// is stored.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static ValueType GetLockHandle()
    {
        if (lockHandle != null)
        {
            IntPtr value = new IntPtr(lockHandle);
            return GCHandle.FromIntPtr(value);
        }
        return null;
    }

    /// <summary>
    /// lockHandle is cleared first, then bbo receives the new object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void SetLockObject(object value)
    {
        lockHandle = null;
        bbo(value);
    }

    /// <summary>
    /// A lock counts as present exactly when bbp returns non-null.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasLock()
    {
        return (byte)((bbp() != null) ? 1 : 0) != 0;
    }

    /// <summary>
    /// The first reference creates a new lock object and resets the count to 0 before incrementing,
    /// so the count is 1 afterwards. For example, two adds then two releases give counts 1, 2, 1,
    /// 0, and bbq runs on the last release.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockReference()
    {
        if (!HasLock())
        {
            SetLockObject(new object());
            lockRefCount = 0;
        }
        lockRefCount++;
    }

    /// <summary>
    /// bbq runs only when the count reaches exactly 0.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLockReference()
    {
        lockRefCount--;
        if (lockRefCount == 0)
        {
            bbq();
        }
    }

    /// <summary>
    /// EnterLock and ExitLock use Monitor on whatever bbp returns. They must be called in matched
    /// pairs on the same thread and only while a lock exists; the Try variants check HasLock first.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(bbp());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(bbp());
    }

    /// <summary>
    /// Returns true only if a lock existed and was entered; otherwise nothing is entered and false
    /// is returned.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool result = false;
        if (HasLock())
        {
            EnterLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Returns true only if a lock existed and ExitLock ran on it.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;
        if (HasLock())
        {
            ExitLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Adds a reference, creating the lock on first use, then reports whether a lock now exists.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockReference();
        return HasLock();
    }

    /// <summary>
    /// Drops one reference; the lock object is handed to bbq when the last reference goes.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void UninitializeLock()
    {
        ReleaseLockReference();
    }

    /// <summary>
    /// Sets up the process-wide at-exit table only if InitializeLock succeeds. It allocates 256
    /// bytes from the unmanaged heap, stores the encoded start in both aik and aio so the table
    /// starts empty, and records capacity 32 in ail. Returns 1 on success and 0 otherwise.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static int _initatexit_m()
    {
        bool flag = true;
        int result = 0;
        if (InitializeLock() == flag)
        {
            // 256 bytes hold 32 pointer-sized entries of 8 bytes each, matching the capacity of
            // 32.
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            aik = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            aio = aik;
            ail = 32uL;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// App-domain version of the same setup, writing the __onexit and __exit_list fields. Unlike
    /// _initatexit_m, it returns 1 even when InitializeLock reports no lock and nothing was
    /// allocated.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static int _initatexit_app_domain()
    {
        bool flag = true;
        if (InitializeLock() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        return 1;
    }

    /// <summary>
    /// Uses the module that defines b.ThisModule, so tokens resolve against this assembly module.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the numeric value of methodToken as a metadata method token of this module, resolves
    /// it to a runtime method handle, and returns that method's native entry point as a callable
    /// pointer. The token must name a method that this module can resolve.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static delegate*<void*> ResolveFunction(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = GetThisModuleHandle();
        RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
        IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
