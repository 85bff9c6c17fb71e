/*
 * Wraps a Ruby symbol ID; converting a string interns it through rb_intern to get that ID.
 */
namespace RubyInterop
{
    public struct Symbol
    {
        readonly ulong id;
        public Symbol(ulong value)
        {
            id = value;
        }
        public ulong Value
        {
            get { return id; }
        }
        public static implicit operator Symbol(string name)
        {
            return RubyInterop2.Api.rb_intern(name);
        }
    }
}
