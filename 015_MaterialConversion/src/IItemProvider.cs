/*
 * Source of one DetailItem, obtained on demand through GetValue.
 */
namespace MaterialConversion {
    public interface IItemProvider {
        DetailItem GetValue();
    }
}
