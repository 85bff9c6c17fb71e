/*
 * Supplies a DetailItem tagged PhaseKind.Stopping whose only non-zero setting is the third
 * argument, taken unchanged from Blurriness when GetValue runs.
 */
namespace MaterialConversion
{
    public class BlurryProvider : IItemProvider
    {
        private double blurriness;

        public double Blurriness
        {
            get
            {
                return this.blurriness;
            }
            set
            {
                this.blurriness = value;
            }
        }

        public DetailItem GetValue()
        {
            return new DetailItem(PhaseKind.Stopping, 0d, Blurriness, 0d, 0d, false, default(ImageData));
        }
    }
}
