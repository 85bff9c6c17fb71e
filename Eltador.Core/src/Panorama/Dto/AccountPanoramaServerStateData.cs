using System;

namespace Eltador.Panorama.Dto
{
    /// <summary>
    /// A panorama in the user's account as the service holds it. <see cref="AccountViewGuid"/> names the account view;
    /// <see cref="PanoramaGuid"/> is the upload it was finished from.
    /// </summary>
    public class AccountPanoramaServerStateData
    {
        public Guid AccountViewGuid { get; set; }

        public Guid PanoramaGuid { get; set; }

        public string UserId { get; set; }

        public string Title { get; set; }

        public string ProjectName { get; set; }

        public string ViewLink { get; set; }

        public string ImageDownloadUrl { get; set; }

        public string ThumbnailDownloadUrl { get; set; }

        public bool IsStereo { get; set; }

        public bool IsTrial { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public DateTime CreatedAt { get; set; }

        public PanoramaCamera Camera { get; set; }
    }
}
