using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using Eltador.Localization.Dto.Languages;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

/// <summary>
/// Represents an API client for managing languages.
/// </summary>
public interface ILanguageApiClient : IReadOnlyApiClient<LanguageResponse, FilterLanguageRequest>
{
    /// <summary>
    /// Returns the language with the specified ISO code.<br />
    /// If the language does not exist, a <see cref="LanguageNotFoundException"/> is thrown.
    /// </summary>
    /// <param name="isoCode">The ISO code (e.g. de-DE) of the language to get.</param>
    /// <param name="cancellationToken">An instance of a <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
    /// <exception cref="LanguageNotFoundException"/>
    Task<LanguageResponse> GetAsync(CultureInfo isoCode, CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves a range of languages by their ISO codes. 
    /// </summary>
    /// <param name="languages">The languages to retrieve.</param>
    /// <param name="cancellationToken">An instance of a <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
    Task<ICollection<LanguageResponse>> GetRangeAsync(IEnumerable<CultureInfo> languages, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ensures a language with the properties specified in the <paramref name="request"/> exists within the store.
    /// </summary>
    /// <param name="request">The request containing the language's ISO code and display name.</param>
    /// <param name="cancellationToken">An instance of a <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
    Task<LanguageResponse> EnsureAsync(EnsureLanguageRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ensures a language with the specified ISO code exists within the store.
    /// </summary>
    /// <param name="language">The language's ISO code (e.g. en-GB).</param>
    /// <param name="cancellationToken">An instance of a <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
    Task<LanguageResponse> EnsureAsync(CultureInfo language, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ensures a range of languages specified in the <paramref name="requests"/> exist within the store.
    /// </summary>
    /// <param name="requests">The requests for the provided languages.</param>
    /// <param name="cancellationToken">An instance of a <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
    Task<ICollection<LanguageResponse>> EnsureRangeAsync(IEnumerable<EnsureLanguageRequest> requests, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ensures a range of languages specified in the <paramref name="languages"/> exist within the store.
    /// </summary>
    /// <param name="languages">The ISO codes of the languages.</param>
    /// <param name="cancellationToken">An instance of a <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
    Task<ICollection<LanguageResponse>> EnsureRangeAsync(IEnumerable<CultureInfo> languages, CancellationToken cancellationToken = default);
}
