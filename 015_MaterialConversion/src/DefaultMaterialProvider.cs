/*
 * Returns a fixed all-zero DetailItem tagged PhaseKind.Initial, with false and default ImageData.
 */
namespace MaterialConversion
{
    public class DefaultMaterialProvider : IItemProvider
    {
        public DetailItem GetValue()
        {
            return new DetailItem(PhaseKind.Initial, 0d, 0d, 0d, 0d, false, default(ImageData));
        }
    }
}
