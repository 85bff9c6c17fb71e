/*
 * Holds the token that Json.NET reads from the login response.
 */
namespace LicenseClient
{
    public class TokenResponse
    {
        private string token;

        public string Token
        {
            get => token;
            set => token = value;
        }
    }
}
