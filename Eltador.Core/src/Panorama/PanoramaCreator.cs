/*
 * Wraps a rendered panorama image, its project name, stereo flag and camera into a new
 * PanoramaData stamped with the current UTC time, then hands it to the injected provider's Add.
 */
using System;

namespace Eltador.Panorama
{
    public class PanoramaCreator : IPanoramaCreator
    {
        private readonly IPanoramaProvider _panoramaProvider;

        public PanoramaCreator(IPanoramaProvider panoramaProvider)
        {
            _panoramaProvider = panoramaProvider;
        }

        public void CreatePanorama(byte[] panoramaImage, string projectName, bool isStereo, PanoramaCameraParams camera)
        {
            var data = new PanoramaData
            {
                TimeOfCreation = DateTime.UtcNow,
                ImageContent = panoramaImage,
                ProjectName = projectName,
                IsStereo = isStereo,
                Camera = camera,
                ImageIsRotated = true
            };

            // Width, Height and ThumbnailContent are not set here.
            _panoramaProvider.Add(data);
        }
    }
}
