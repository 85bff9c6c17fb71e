/*
 * Holds a native pointer that may be null and a native cleanup function pointer; HasValue and the
 * bool conversion only test the pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

[StructLayout(LayoutKind.Sequential)]
public readonly unsafe partial struct BoxedOptional<T> : IDisposable where T : unmanaged
{
	public readonly T* Value;

	private readonly delegate*<T*, void> _cleanup;

	public bool HasValue => Value != null;

	public static implicit operator bool(BoxedOptional<T> x) => x.HasValue;
}
