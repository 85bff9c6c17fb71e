namespace Eltador.Localization.Client;

/// <summary>
/// The published translations, as the product reads them.
/// </summary>
public interface IPublishedTranslationApiClient : ITranslationApiClient
{
}
