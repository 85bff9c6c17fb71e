namespace Eltador.LanguageReporting.Client
{
    /// <summary>
    /// The language-report service (which languages the program runs in). The program registers it; none of its
    /// callers asks it anything yet.
    /// </summary>
    public interface ILanguageReportClient
    {
    }
}
