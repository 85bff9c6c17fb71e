/*
 * Holds an OAuth token result (expiry, access token and refresh token) whose values are set once
 * through the constructor. Validate requires a non-empty access token that has not yet expired by
 * the local clock. Equality compares all three values, and the hash code and operators follow it.
 */
using System;
using System.Collections.Generic;

namespace Eltador.Network
{
    using A;

    [AssemblyInfo("Represents a succesful authentication."), Serializable]
    public struct OAuthTokenInfo : IEquatable<OAuthTokenInfo>
    {
        public OAuthTokenInfo(DateTimeOffset expiresAt, string accessToken, string refreshToken)
        {
            this.ExpiresAt = expiresAt;
            this.AccessToken = accessToken;
            this.RefreshToken = refreshToken;
        }

        public DateTimeOffset ExpiresAt { get; }
        public string AccessToken { get; }
        public string RefreshToken { get; }

        public bool Validate()
        {
            if (string.IsNullOrEmpty(AccessToken))
            {
                return false;
            }

            // The comparison is strict, so a token expiring exactly now is already invalid;
            // DateTimeOffset compares instants, so differing offsets don't matter.
            return ExpiresAt > DateTimeOffset.Now;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is OAuthTokenInfo))
            {
                return false;
            }

            var info = (OAuthTokenInfo)obj;
            return Equals(info);
        }

        public bool Equals(OAuthTokenInfo other)
        {
            // Strings compare by ordinal value, so two null tokens count as equal.
            return ExpiresAt.Equals(other.ExpiresAt) &&
                   AccessToken == other.AccessToken &&
                   RefreshToken == other.RefreshToken;
        }

        public override int GetHashCode()
        {
            // The default string comparer yields 0 for a null token instead of throwing.
            var hashCode = -1542615345;
            hashCode = hashCode * -1521134295 + ExpiresAt.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AccessToken);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(RefreshToken);
            return hashCode;
        }

        public static bool operator ==(OAuthTokenInfo left, OAuthTokenInfo right) => left.Equals(right);
        public static bool operator !=(OAuthTokenInfo left, OAuthTokenInfo right) => !(left == right);
    }
}
