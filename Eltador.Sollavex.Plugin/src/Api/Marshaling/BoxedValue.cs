/*
 * Holds a pointer to an unmanaged T together with a managed function pointer that takes that same
 * T*.
 */
using System;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public unsafe readonly partial struct BoxedValue<T> : IDisposable
    where T : unmanaged
{
    public readonly T* Value;
    private readonly delegate*<T*, void> _cleanup;
}
