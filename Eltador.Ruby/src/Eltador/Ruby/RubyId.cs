/*
 * An interned Ruby ID; strings convert implicitly via rb_intern on RubyApi.Do, set by Initialize.
 */
namespace Eltador.Ruby
{
    public struct RubyId
    {
        public RubyId(ulong value)
        {
            Value = value;
        }

        public ulong Value { get; }

        public static implicit operator RubyId(string name)
        {
            return RubyApi.Do.rb_intern(name);
        }
    }
}
