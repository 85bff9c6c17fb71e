/*
 * Source of one ResultItem, read on demand through GetValue.
 */
namespace MaterialConversion {
    public interface IResultProvider {
        ResultItem GetValue();
    }
}
