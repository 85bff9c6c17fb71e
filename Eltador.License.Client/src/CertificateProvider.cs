/*
 * Verifies data signed with an RSA key whose certificate is embedded here, for two kinds of input:
 * raw HTTP payloads with Base64 signatures, and license keys sent as signed JWTs.
 * CertificateProvider builds the certificate once, and both crypto classes ask it for that
 * certificate on every call and pass it to PemKeyReader.ReadPublicKey to get an RSA key. For
 * licenses, the path runs through signature check, content match, time check, then claim
 * extraction by key type. Claims are turned into typed values by GetClaimValue, which falls back
 * to defaults instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Microsoft.IdentityModel.Tokens;
using Eltador.License.Dto;
using System.IdentityModel.Tokens.Jwt;

namespace Eltador.License.Utils
{
    public class CertificateProvider : ICertificateProvider
    {
        private const string certificatePrivateKey =
@"MIICrDCCAZQCCQCuAUKPub0F1jANBgkqhkiG9w0BAQsFADAXMRUwEwYDVQQKDAxFbnNjYXBlIEdtYkgwIBcNMjAwNjE5MTM0NzA0WhgPMjEyMDA1MjYxMzQ3MDRaMBcxFTATBgNVBAoMDEVuc2NhcGUgR21iSDCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAJUqZmK50eCpsRyiwaYklhOEm/2jsmsOZ+ctn7eWl2fPDethg4M3QByJCXqXwkKItzO4a6Kawz4KhYAxc7NURiNHABl9D0S4lG09WlzmYQrvgYtffuEFGPiXdbyokNlxLCPswZ0tULSEKMOJ6EkKhElkPJVZM9P9DS3tgB2+6VQfZrdw4D5EJwTAY7wBBXXmhDvFsX/W8/Ylc5F950eSnVLvISCpPFrW368beIsL5BEKkEMFcDMWlhYCbgd2Sfpc2syG+l7rPjmHMdpMdX+j5MmyvPLqPwmgsuNpr0xyxEq8seFW8I44NirpTJzaaqg/8YuhF21ZiQvTNGZoUfoQLk0CAwEAATANBgkqhkiG9w0BAQsFAAOCAQEAg1nvpYf846/kwHrERWlej8q3oPgpzKBuHS77LiDCkCUMgpG4TsWRYhyjgjkWc2flLjrqHRww/Qok+er7lkqswevCoKACruAN7dokU1Wg8jZVRcbnKdvhf2ZyaWDnByLHvFXdiI3VuVLQKdUbBQssfYFSw7GcdTOmgrdHs0/Dn8XWtcJUAmKxxjRyXknqpszgCzMKHIOltLs8WAvid0Qa0HXAeJZC0kZoQwe/L9t/4l2BRLpgarxO306tjuCcI5e47kvYPpbCQvUNuOECX8ZPuJbbTcWNTXVvSIk/gu7b0HK6sT74cRPIYFd5MUtkOaKo+7mmb9Coi/m7uIbXaSotaw==";

        private const string certificatePublicKey =
"\r\n-----BEGIN PUBLIC KEY-----\r\n" +
"MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAlSpmYrnR4KmxHKLBpiSW\r\n" +
"E4Sb/aOyaw5n5y2ft5aXZ88N62GDgzdAHIkJepfCQoi3M7hroprDPgqFgDFzs1RG\r\n" +
"I0cAGX0PRLiUbT1aXOZhCu+Bi19+4QUY+Jd1vKiQ2XEsI+zBnS1QtIQow4noSQqE\r\n" +
"SWQ8lVkz0/0NLe2AHb7pVB9mt3DgPkQnBMBjvAEFdeaEO8Wxf9bz9iVzkX3nR5Kd\r\n" +
"Uu8hIKk8Wtbfrxt4iwvkEQqQQwVwMxaWFgJuB3ZJ+lzazIb6Xus+OYcx2kx1f6Pk\r\n" +
"ybK88uo/CaCy42mvTHLESryx4Vbwjjg2KulMnNpqqD/xi6EXbVmJC9M0ZmhR+hAu\r\n" +
"TQIDAQAB\r\n" +
"-----END PUBLIC KEY-----\r\n";

        /// <summary>
        /// Certificate whose public key verifies license signatures
        /// </summary>
        private readonly X509Certificate2 privateCertificate;

        public CertificateProvider()
        {
            // The certificate is built once per provider instance, so every caller of
            // GetSigningCertificate shares the same object.
            privateCertificate = new X509Certificate2(Convert.FromBase64String(certificatePrivateKey));
        }

        public X509Certificate2 GetSigningCertificate()
        {
            return privateCertificate;
        }
    }

    public class ClientHttpCrypto : IClientHttpCrypto
    {
        /// <summary>
        /// This public key is used to verify the signature
        /// </summary>
        private readonly ICertificateProvider privateKey;

        public ClientHttpCrypto(ICertificateProvider privateKey)
        {
            this.privateKey = privateKey;
        }

        /// <summary>
        /// A fresh RSA key is made from the certificate on each call. An invalid Base64 signature
        /// makes Convert.FromBase64String throw a FormatException, which is not caught here.
        /// </summary>
        public bool VerifySignature(byte[] data, string signB64)
        {
            RSA csp = GetRsaCryptoServiceProvider();

            /* Decode the signature. */
            var signature = Convert.FromBase64String(signB64);

            /* verify the signature */
            return RsaVerifier.VerifyData(csp, data, signature, HashAlgorithmName.SHA256, null);
        }

        private RSA GetRsaCryptoServiceProvider()
        {
            return PemKeyReader.ReadPublicKey(privateKey.GetSigningCertificate());
        }
    }

    public class ClientLicenseCrypto : IClientLicenseCrypto
    {
        private readonly ICertificateProvider privateKey;

        public ClientLicenseCrypto(ICertificateProvider privateKey )
        {
            this.privateKey = privateKey;
        }

        private RsaSecurityKey GetSecurityKey()
        {
            return new RsaSecurityKey(PemKeyReader.ReadPublicKey(privateKey.GetSigningCertificate()));
        }

        public LicenseError ValidateLicenseKey(string signedToken, byte[] content)
        {
            // Runs the full parse and validation but discards the extracted data, so only the
            // error code reaches the caller.
            return ParseAndValidateLicenseKey(signedToken, content, out ILicenseKeyData _);
        }

        public LicenseError ParseAndValidateLicenseKey<T>(string signedToken, byte[] content, out T data) where T : class, ILicenseKeyData
        {
            var error = ParseAndValidateLicenseKey(signedToken, content, out ILicenseKeyData d);
            // If the extracted data is not a T, data becomes null while the error can still be
            // NoError, so callers must check both.
            data = d as T;

            return error;
        }

        public LicenseError ParseAndValidateLicenseKey(string signedToken, byte[] content, out ILicenseKeyData data)
        {
            var kvError = TryValidateToken(signedToken, content, out var token);
            // Content and time failures also null the token in TryValidateToken, so data is
            // non-null only when the result is NoError.
            if (kvError == LicenseError.InvalidKey || token == null)
            {
                data = null;
                return kvError;
            }

            var claims = token.Claims;
            // A missing or unparsable type claim yields the enum's zero value, which then picks a
            // branch like any other value.
            var licenseKeyType = GetClaimValue(claims, Types.LicenseKeyType, default(LicenseKeyType));

            switch (licenseKeyType)
            {
                case LicenseKeyType.LicenseKey:
                    data = ExtractNormalKeyData(token);
                    break;
                case LicenseKeyType.SessionKey:
                    // This exception and the one below are thrown outside TryValidateToken's
                    // catch, so they reach the caller instead of becoming InvalidKey.
                    throw new NotSupportedException();
                case LicenseKeyType.OfflineKey:
                    data = ExtractOfflineKeyData(token);
                    break;
                case LicenseKeyType.GracePeriodToken:
                    data = ExtractGracePeriodKeyData(token);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return kvError;
        }

        private static LicenseKeyData ExtractNormalKeyData(JwtSecurityToken token)
        {
            return new LicenseKeyData
            {
                LicenseId = GetClaimValue<string>(token.Claims, Types.LicenseId)
            };
        }

        private static OfflineKeyData ExtractOfflineKeyData(JwtSecurityToken token)
        {
            return new OfflineKeyData
            {
                IssuedAt = token.IssuedAt,
                Expires = token.ValidTo,
                LicenseId = GetClaimValue<string>(token.Claims, Types.LicenseId),
                Metadata = token.Claims.Where(x => x.Type == Types.Product).Select(x =>
                    ParseClaimAsJson(x, new KeyValuePair<string, string>())).ToList()
            };
        }

        private static GracePeriodKeyData ExtractGracePeriodKeyData(JwtSecurityToken token)
        {
            return new GracePeriodKeyData
            {
                IssuedAt = token.IssuedAt,
                Expires = token.ValidTo,
                LicenseId = GetClaimValue<string>(token.Claims, Types.LicenseId)
            };
        }

        private LicenseError TryValidateToken(string token, byte[] content, out JwtSecurityToken securityToken)
        {
            securityToken = null;
            try
            {
                var jwtTokenHandler = new JwtSecurityTokenHandler();

                // Issuer, audience and lifetime checks are all off, so the handler only checks the
                // signature against the certificate's key. Lifetime is checked afterwards in
                // ValidateTime.
                var tokenValidationParameters = new TokenValidationParameters
                {
                    ClockSkew = TimeSpan.Zero,
                    ValidateLifetime = false, //do it manual because separate error messages needed 
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    IssuerSigningKey = GetSecurityKey()
                };

                // ValidateToken throws on a malformed token or a bad signature, and the catch
                // below turns that into InvalidKey.
                jwtTokenHandler.ValidateToken(token, tokenValidationParameters, out var validatedToken);
                securityToken = (JwtSecurityToken) validatedToken;

                var contentError = ValidateContent(content, securityToken);
                // LicenseError.NoError means "no error" throughout this class.
                if (contentError != LicenseError.NoError)
                {
                    securityToken = null;
                    return contentError;
                }

                var timeError = ValidateTime(securityToken);
                if (timeError != LicenseError.NoError)
                {
                    securityToken = null;
                    return timeError;
                }

                return LicenseError.NoError;
            }
            catch
            {
                // Any exception, whatever its cause, is reported the same way, as InvalidKey.
                return LicenseError.InvalidKey;
            }
        }

        private static LicenseError ValidateContent(byte[] content, JwtSecurityToken token)
        {
            // Without a Hash claim the token is not bound to any content and passes.
            var contentHash = GetClaimValue<string>(token.Claims, Types.Hash);
            if (contentHash == null)
                return LicenseError.NoError;

            // The claim is compared with the plain Base64 of the content, with no hashing here.
            // For example, content bytes 1, 2, 3 encode as "AQID", so the claim must be exactly
            // "AQID". Null content fails whenever the claim is present.
            if (content == null || contentHash != Convert.ToBase64String(content))
                return LicenseError.FingerprintError;

            return LicenseError.NoError;
        }

        private static LicenseError ValidateTime(JwtSecurityToken token)
        {
            var validFrom = token.ValidFrom;
            var now = DateTime.UtcNow;

            // DateTime.MinValue means the token carries no not-before time. A token that is not
            // valid yet is reported as Expired too, so callers cannot tell the two apart.
            if (validFrom != DateTime.MinValue && validFrom > now)
                return LicenseError.Expired;

            var validUntil = token.ValidTo;
            if (validUntil != DateTime.MinValue)
            {
                // With zero skew, a token whose expiry is even one second past UtcNow fails.
                if (validUntil < now)
                    return LicenseError.Expired;
            }

            return LicenseError.NoError;
        }

        private static T GetClaimValue<T>(IEnumerable<Claim> claims, string claimType, T def = default(T))
        {
            // Only the first claim of the given type is read, so later duplicates are ignored.
            var claim = claims.FirstOrDefault(c => c.Type == claimType);
            if (claim == null)
                return def;

            // Standard claim value types such as the XML schema string URI do not start with
            // "System" and so take the type-conversion path. Only value types starting with
            // "System" are parsed as JSON.
            if (!claim.ValueType.StartsWith("System"))
                return ParseClaimAsType(claim, def);

            return ParseClaimAsJson(claim, def);
        }

        private static T ParseClaimAsType<T>(Claim claim, T def)
        {
            try
            {
                var t = typeof(T);
                // Enums are parsed ignoring case, so "offlinekey" gives LicenseKeyType.OfflineKey.
                // A number string is also accepted by Enum.Parse.
                if (t.IsEnum)
                    return (T) Enum.Parse(t, claim.Value, true);
                else
                    return (T) Convert.ChangeType(claim.Value, typeof(T));
            }
            catch
            {
                // Any conversion failure, such as "abc" converted to int, returns the default
                // value instead of throwing.
                return def;
            }
        }

        private static T ParseClaimAsJson<T>(Claim claim, T def)
        {
            try
            {
                // A value that is not valid JSON for T returns the default value. Valid JSON null
                // gives default(T) without an exception.
                return JsonConvert.DeserializeObject<T>(claim.Value);
            }
            catch
            {
                return def;
            }
        }

    }
}
