namespace MaterialConversion {
    /// <summary>
    /// Source of one ValueItem, read on demand through GetValue.
    /// </summary>
    public interface IValueProvider {
        ValueItem GetValue();
    }
}
