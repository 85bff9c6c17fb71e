namespace Eltador.EltadorSettings.Converter
{
    /// <summary>
    /// Interface which describes a converter to convert the values of an
    /// <see cref="ISingleValueObject{TValue}"/> into the appropriate format.
    /// </summary>
    /// <typeparam name="TSetting">The <see cref="ISingleValueObject{TValue}"/>
    /// implementation type.</typeparam>
    /// <typeparam name="TValue">The value of the<see cref="ISingleValueObject{TValue}"/>.
    /// </typeparam>
    public interface ISingleValueObjectConverter<TSetting, TValue>
        where TSetting : ISingleValueObject<TValue>
    {
        /// <summary>
        /// Converts the value of the <see cref="ISingleValueObject{TValue}"/> into the
        /// appropriate format.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        object Convert(TValue value);
    }
}
