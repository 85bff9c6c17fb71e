/*
 * Threshold checks: an opacity of 0.95 or more counts as a transparency mask, and an image fade
 * below 1 counts as colored albedo.
 */
namespace Eltador.Materials
{
    public static class MaterialThresholds
    {
        public static bool IsTransparancyMask(double opacity)
        {
            return opacity >= 0.95;
        }

        public static bool IsColoredAlbedoTexture(double imageFade)
        {
            return imageFade < 1;
        }
    }
}
