using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

/// <summary>
/// Represents a managed span that can be used to pass data to and from native code.
/// <br/> When creating instances in C#, never allocate and pin your own buffer.
///  <br/> Use the helper methods ManagedSpan.Create to ensure correct handle tracking.
/// </summary>
/// <typeparam name="T">The unmanaged data type the underlying managed object holds.</typeparam>
[StructLayout(LayoutKind.Sequential)]
public readonly unsafe struct ManagedSpan<T> where T : unmanaged
{
	/// <summary>
	/// GCHandle that pins the buffer; native code releases it through FreeSpan.
	/// </summary>
	public readonly nint Handle;
	public readonly T* Data;
	public readonly int Size;

	public ManagedSpan(T* data, int size, nint handle)
	{
		Size = size;
		Data = data;
		Handle = handle;
	}
}

/// <summary>
/// Factory methods that pin a managed buffer and record its GCHandle, so native code can free it
/// later.
/// </summary>
public static class ManagedSpan
{
	internal const string TraceTag = nameof(ManagedSpan);

	/// <summary>
	/// Per-handle trace record; AllocationDelta presumably marks an allocation or a release of a
	/// handle.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct TraceData
	{
		public nint Handle;
		public int AllocationDelta;
	}

	/// <summary>
	/// Converts the passed string to UTF16 encoded bytes and marshals these bytes to the returned struct.
	/// </summary>
	/// <returns>A ManagedSpan&lt;char&gt; wrapper.</returns>
	public static ManagedSpan<char> CreateUtf16(string data) => Create<char>(data, data.Length);

	/// <summary>
	/// Converts the passed string to UTF8 encoded bytes and marshals these bytes to the returned struct.
	/// </summary>
	/// <returns>A ManagedSpan&lt;byte&gt; wrapper.</returns>
	public static ManagedSpan<byte> CreateUtf8(string data) => Create(Encoding.UTF8.GetBytes(data));

	/// <summary>
	/// Pins and marshals the passed <see cref="data"/> to the returned struct.
	/// </summary>
	/// <param name="data">Some unmanaged data buffer</param>
	/// <returns>A ManagedSpan wrapper.</returns>
	public static ManagedSpan<T> Create<T>(T[] data) where T : unmanaged => Create<T>(data, data.Length);

	/// <summary>
	/// Called from native code once it is done with a span; it checks IsAllocated before freeing.
	/// </summary>
	[UnmanagedCallersOnly]
	private static void FreeSpan(nint handle)
	{
		var gcHandle = GCHandle.FromIntPtr(handle);
		if (gcHandle.IsAllocated)
		{
			gcHandle.Free();
		}
	}
}
