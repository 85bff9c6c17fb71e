/*
 * Carries a value and a Bool flag by value; constructing from a value sets the flag, while a
 * default instance has a zeroed value and HasValue false.
 */
using System.Runtime.InteropServices;
using Eltador.Marshaling;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

[StructLayout(LayoutKind.Sequential)]
public readonly struct Optional<T> where T : unmanaged
{
    public readonly T Value;
    public readonly Bool HasValue;

    public Optional(in T value)
    {
        Value = value;
        HasValue = true;
    }

    public static implicit operator Optional<T>(in T x) => new Optional<T>(in x);
    
    public static implicit operator bool(in Optional<T> x) => x.HasValue;
}
