using System;

namespace Eltador.WebStandalone.Dto
{
    /// <summary>
    /// A package was uploaded; the owner is null for account uploads.
    /// </summary>
    public class PackageUploadedEventArgs : EventArgs
    {
        public PackageUploadedEventArgs(UploadResult uploadResult, UserIdentity owner)
        {
            UploadResult = uploadResult;
            Owner = owner;
        }

        public UploadResult UploadResult { get; }

        public UserIdentity Owner { get; }
    }
}
