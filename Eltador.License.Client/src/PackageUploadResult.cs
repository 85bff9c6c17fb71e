/*
 * Holds the outcome of a package upload, pairing the package Guid with the Uri where it is
 * located; both values are fixed in the constructor and exposed only through getters.
 */
using System;

namespace LicenseClient
{
    public class PackageUploadResult
    {
        private readonly Guid packageId;
        private readonly Uri location;

        public PackageUploadResult(Guid packageId, Uri location)
        {
            this.packageId = packageId;
            this.location = location;
        }

        public Guid PackageId
        {
            get
            {
                return packageId;
            }
        }

        public Uri Location
        {
            get
            {
                return location;
            }
        }
    }
}
