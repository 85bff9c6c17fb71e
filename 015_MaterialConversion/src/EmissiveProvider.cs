/*
 * Supplies a DetailItem tagged PhaseKind.Rendering that carries Brightness unchecked as the fourth
 * argument; other numbers are zero, the flag false, the image default.
 */
namespace MaterialConversion
{
    public class EmissiveProvider : IItemProvider
    {
        private double brightness;

        public double Brightness
        {
            get
            {
                return this.brightness;
            }
            set
            {
                this.brightness = value;
            }
        }

        public DetailItem GetValue()
        {
            return new DetailItem(PhaseKind.Rendering, 0d, 0d, Brightness, 0d, false, default(ImageData));
        }
    }
}
