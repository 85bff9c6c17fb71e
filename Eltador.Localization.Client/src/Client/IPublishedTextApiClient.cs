namespace Eltador.Localization.Client;

/// <summary>
/// The published texts, as the product reads them.
/// </summary>
public interface IPublishedTextApiClient : ITextApiClient
{
}
