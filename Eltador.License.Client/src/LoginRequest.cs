/*
 * Carries login credentials; TokenClient serializes it with Json.NET, which writes the public
 * Username and Password properties.
 */
namespace LicenseClient
{
    public class LoginRequest
    {
        private string username;

        private string password;

        public string Username
        {
            get => username;
            set => username = value;
        }

        public string Password
        {
            get => password;
            set => password = value;
        }
    }
}
