using System;

namespace Eltador.WebStandalone.Dto
{
    /// <summary>
    /// The id of an uploaded package and the address it is viewed at.
    /// </summary>
    public class UploadResult
    {
        public UploadResult(Guid packageId, Uri location)
        {
            PackageId = packageId;
            Location = location;
        }

        public Guid PackageId { get; }

        public Uri Location { get; }
    }
}
