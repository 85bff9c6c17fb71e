/*
 * Pairs a panorama's data with the file name it came from.
 */
using Eltador.Panorama;

namespace Eltador.UploadsMigration
{
    public class MigrationPanoramaData
    {
        public string Filename { get; init; }

        public PanoramaData Data { get; init; }
    }
}
