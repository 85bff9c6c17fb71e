using System;

namespace Eltador.Panorama.Dto
{
    /// <summary>
    /// Finishes the replacement of an account panorama once the new images are stored.
    /// </summary>
    public class AccountPanoramaReplaceRequest
    {
        public Guid PanoramaGuid { get; set; }

        public string UserId { get; set; }

        public bool IsStereo { get; set; }

        public string ProjectName { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public PanoramaCamera Camera { get; set; }
    }
}
