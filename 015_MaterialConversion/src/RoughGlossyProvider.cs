/*
 * Supplies a DetailItem tagged PhaseKind.Stopped that carries three unchecked settings: Reflection
 * second, Blurriness third and Roughness fifth, leaving the fourth number zero, the flag false and
 * the image default.
 */
using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
    public class RoughGlossyProvider : IItemProvider
    {
        private double roughness;

        private double reflection;

        private double blurriness;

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
        /// Roughness is declared first among the fields but goes last among the numbers, so
        /// argument order follows DetailItem, not this class.
        /// </summary>
        public DetailItem GetValue()
        {
            return new DetailItem(PhaseKind.Stopped, Reflection, Blurriness, 0d, Roughness, false, default(ImageData));
        }
    }
}
