/*
 * Declares get, save and remove for a single string token.
 */
namespace Eltador.License
{
    public interface IGracePeriodTokenStorage
    {
        string GetToken();

        void SaveToken(string token);

        void RemoveToken();
    }
}
