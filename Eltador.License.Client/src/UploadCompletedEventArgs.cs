/*
 * Carries event data for a finished upload: the upload result together with the PackageState of
 * its owner, both set once in the constructor and read-only afterwards.
 */
using System;

namespace LicenseClient
{
    public class UploadCompletedEventArgs : EventArgs
    {
        private readonly PackageUploadResult uploadResult;
        private readonly PackageState owner;

        public UploadCompletedEventArgs(PackageUploadResult uploadResult, PackageState owner)
        {
            this.uploadResult = uploadResult;
            this.owner = owner;
        }

        public PackageUploadResult UploadResult
        {
            get
            {
                return uploadResult;
            }
        }

        public PackageState Owner
        {
            get
            {
                return owner;
            }
        }
    }
}
