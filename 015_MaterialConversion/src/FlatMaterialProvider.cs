/*
 * Returns a fixed all-zero DetailItem tagged PhaseKind.Loading, with false and default ImageData.
 */
namespace MaterialConversion
{
    public class FlatMaterialProvider : IItemProvider
    {
        public DetailItem GetValue()
        {
            return new DetailItem(PhaseKind.Loading, 0d, 0d, 0d, 0d, false, default(ImageData));
        }
    }
}
