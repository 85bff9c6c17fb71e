/*
 * Supplies a DetailItem tagged PhaseKind.Failed with Reflection second, Blurriness third and the
 * sixth argument true, the only provider here that sets that flag.
 */
namespace MaterialConversion
{
    public class TransparentGlossyProvider : IItemProvider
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
        /// Values are read when GetValue runs, and none is range-checked.
        /// </summary>
        public DetailItem GetValue()
        {
            return new DetailItem(PhaseKind.Failed, Reflection, Blurriness, 0d, 0d, true, default(ImageData));
        }
    }
}
