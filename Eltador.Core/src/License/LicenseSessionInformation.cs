/*
 * Carries the result of a license server session call: status, session key and expiry time.
 */
using System;
using Eltador.License.Dto;

namespace Eltador.License
{
    public struct LicenseSessionInformation
    {
        public LicenseStatus LicenseStatus { get; set; }
        public string SessionKey { get; set; }
        public DateTime SessionValidUntil { get; set; }
    }
}
