/*
 * Holds user-entered web proxy settings for the license client and renders them as text with the
 * password masked.
 */
namespace Eltador.License
{
    /// <summary>
    /// Provides web/http proxy configuration made by the user for the license client.
    /// </summary>
    public class WebProxySettings
    {
        // ReSharper disable once StringLiteralTypo
        public bool UseSystemProxy { get; set; } = true;
        public string Url { get; set; }
        public short Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        /// <inherheritdoc/>
        public override string ToString()
        {
            // Output is Url:Port directly followed by the user part, e.g. Url "proxy", Port 8080,
            // Username "u" with a password gives "proxy:8080Username='u' Password='*'"; the
            // password itself never appears, and without a username no password part is written.
            var additionalSettings = string.Empty;
            if (!string.IsNullOrEmpty(Username))
            {
                additionalSettings += $@"Username='{Username}'";
                if (!string.IsNullOrEmpty(Password))
                {
                    additionalSettings += " Password='*'";
                }
                else
                {
                    additionalSettings += " Password=''";
                }
            }

            return $"{Url}:{Port}{additionalSettings}";
        }
    }
}
