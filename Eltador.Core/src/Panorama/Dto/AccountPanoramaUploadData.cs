using System;

namespace Eltador.Panorama.Dto
{
    /// <summary>
    /// Reserved upload of an account panorama: its guid and the addresses its image and thumbnail are put to.
    /// </summary>
    public class AccountPanoramaUploadData
    {
        public Guid Guid { get; set; }

        public string ImageUploadUrl { get; set; }

        public string ThumbnailUploadUrl { get; set; }
    }
}
