/*
 * Source of a single MaterialLayer, read on demand through GetValue.
 */
namespace MaterialConversion {
    public interface IDetailProvider {
        MaterialLayer GetValue();
    }
}
