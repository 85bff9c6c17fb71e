using System;

namespace Eltador.Panorama.Dto
{
    /// <summary>
    /// Finishes an account panorama upload once its images are stored.
    /// </summary>
    public class AccountPanoramaMetaData
    {
        public Guid PanoramaGuid { get; set; }

        public string LicenseId { get; set; }

        public string UserId { get; set; }

        public bool IsStereo { get; set; }

        public string Title { get; set; }

        public string ProjectName { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public PanoramaCamera Camera { get; set; }
    }
}
