/*
 * Supplies a DetailItem tagged PhaseKind.Failed with Reflection second and Roughness fifth; the
 * third and fourth numbers are zero, the flag false and the image default.
 */
namespace MaterialConversion
{
    public class RoughReflectiveProvider : IItemProvider
    {
        private double reflection;

        private double roughness;

        public double Reflection
        {
            get
            {
                return this.reflection;
            }
            set
            {
                this.reflection = value;
            }
        }

        public double Roughness
        {
            get
            {
                return this.roughness;
            }
            set
            {
                this.roughness = value;
            }
        }

        public DetailItem GetValue()
        {
            // Same tag as TransparentGlossyProvider; only the arguments tell the two apart.
            return new DetailItem(PhaseKind.Failed, Reflection, 0d, 0d, Roughness, false, default(ImageData));
        }
    }
}
