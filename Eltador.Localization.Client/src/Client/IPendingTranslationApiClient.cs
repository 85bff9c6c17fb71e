namespace Eltador.Localization.Client;

/// <summary>
/// The translations that are not yet published.
/// </summary>
public interface IPendingTranslationApiClient : ITranslationApiClient
{
}
