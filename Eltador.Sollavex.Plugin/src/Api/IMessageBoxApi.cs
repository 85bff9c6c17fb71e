/*
 * Three message box calls that each take a title and a body; only ShowQuestion returns a result,
 * as a bool.
 */
namespace Eltador.Sollavex.Plugin.Api;

public interface IMessageBoxApi
{
    void Show(string title, string body);
    void ShowCritical(string title, string body);
    bool ShowQuestion(string title, string body);
}
