namespace Eltador.Ruby
{
    /// <summary>
    /// Generic interface for components that are instances
    /// </summary>
    public interface IRubyInstance
    {
        /// <summary>
        /// Gets the Ruby value contained
        /// </summary>
        RubyValue Value { get; }
    }
}
