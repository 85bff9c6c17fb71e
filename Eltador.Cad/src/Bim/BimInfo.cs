namespace Eltador.Cad.Bim
{
    /// <summary>
    /// One named piece of information of an <see cref="IBimElement"/>. The value is held by
    /// <see cref="BimInfo{T}"/>.
    /// </summary>
    public abstract class BimInfo
    {
        /// <summary>
        /// Gets the name of the information.
        /// </summary>
        public required string Name { get; init; }

        /// <summary>
        /// Gets the name of the group the information belongs to.
        /// </summary>
        public string GroupName { get; init; }

        /// <summary>
        /// Gets the unit of the value.
        /// </summary>
        public BimInfoUnit Unit { get; init; }

        /// <summary>
        /// Gets the value, untyped.
        /// </summary>
        public abstract object Value { get; }
    }

    /// <summary>
    /// A <see cref="BimInfo"/> with a value of type <typeparamref name="T"/>.
    /// </summary>
    public sealed class BimInfo<T> : BimInfo
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        public required T TypedValue { get; init; }

        /// <inheritdoc />
        public override object Value => TypedValue;
    }
}
