using System.Runtime.InteropServices;

namespace Eltador.Archicad.ArchicadApi.Marshaling;

/// <summary>
/// The CleanupMethod should clean up all potentially allocated memory that
/// could have been allocated during a previous function call. For example
/// inside the result structure. The method is called from the AC host when
/// destroying the result.
/// </summary>
/// <param name="result">the result to clean up</param>
[UnmanagedFunctionPointer(CallingConvention.StdCall)]
public unsafe delegate void CleanupMethod(void* result);
