/*
 * Exception whose message is the missing feature license text passed in.
 */
using System;

namespace Eltador.License
{
    public class EltadorLicenseInvalidException : Exception
    {
        public EltadorLicenseInvalidException(string missingFeatureLicense)
            : base(missingFeatureLicense)
        {
        }
    }
}
