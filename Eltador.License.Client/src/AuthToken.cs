/*
 * Holds a token string together with the domain it was issued for; both properties can be set at
 * any time and accept null without checks.
 */
namespace LicenseClient
{
    public class AuthToken
    {
        private string domain;
        private string token;

        public string Domain
        {
            get
            {
                return domain;
            }
            set
            {
                domain = value;
            }
        }

        public string Token
        {
            get
            {
                return token;
            }
            set
            {
                token = value;
            }
        }
    }
}
