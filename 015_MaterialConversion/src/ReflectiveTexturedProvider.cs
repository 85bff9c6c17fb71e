/*
 * Supplies a DetailItem tagged PhaseKind.Ready carrying Reflection and Blurriness as second and
 * third arguments and, unlike the other providers here, an ImageData wrapping ImageBuffer instead
 * of the default.
 */
using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
    public class ReflectiveTexturedProvider : IItemProvider
    {
        private double reflection;

        private double blurriness;

        private byte[] imageBuffer;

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
        /// The array is stored and returned as the same reference, and each GetValue wraps whatever
        /// array is current, null included, without copying it here.
        /// </summary>
        public byte[] ImageBuffer
        {
            get
            {
                return this.imageBuffer;
            }
            set
            {
                this.imageBuffer = value;
            }
        }

        public DetailItem GetValue()
        {
            return new DetailItem(PhaseKind.Ready, Reflection, Blurriness, 0d, 0d, false, new ImageData(ImageBuffer));
        }
    }
}
