/*
 * Supplies a DetailItem tagged PhaseKind.Paused from two unchecked settings, Reflection as the
 * second argument and Blurriness as the third, with the rest zero or default.
 */
namespace MaterialConversion
{
    public class GlossyProvider : IItemProvider
    {
        private double reflection;

        private double blurriness;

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

        /// <summary>
        /// Values are read at call time, so later setter calls change only later items.
        /// </summary>
        public DetailItem GetValue()
        {
            return new DetailItem(PhaseKind.Paused, Reflection, Blurriness, 0d, 0d, false, default(ImageData));
        }
    }
}
