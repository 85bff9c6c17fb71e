/*
 * States what metadata an image needs: none, or 360-degree panorama data.
 */
namespace Eltador.IO
{
    public enum ImageMetadataRequirement
    {
        None,
        Panorama360Degree
    }
}
