/*
 * Wraps a single byte as a boolean for marshaling: any nonzero byte reads as true, while true is
 * stored as 1 and false as 0, so new Bool(2) converts to true.
 */
namespace Eltador.Marshaling
{
    using System.Diagnostics;

    /// <summary>
    /// C++-like marshaling-friendly bool type.
    /// </summary>
    [DebuggerDisplay("{_value != 0}")]
    public readonly struct Bool
    {
        private readonly byte _value;

        public static implicit operator bool(Bool b)
        {
            return b._value != 0;
        }

        public static implicit operator Bool(bool b)
        {
            return new Bool((byte)(b ? 1 : 0));
        }

        public Bool(byte value)
        {
            _value = value;
        }
    }
}
