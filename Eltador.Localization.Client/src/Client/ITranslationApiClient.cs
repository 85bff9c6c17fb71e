using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Localization.Dto;
using Eltador.Localization.Dto.Texts;
using Eltador.WebServices;

namespace Eltador.Localization.Client
{
    /// <summary>
    /// Represents a translation API client interface.
    /// </summary>
    public interface ITranslationApiClient
    {
        /// <summary>
        /// Gets a translation for the ISO code.
        /// </summary>
        /// <param name="referenceGuid">The reference GUID (Either a model GUID or register GUID).</param>
        /// <param name="termGuid">The GUID for a label.</param>
        /// <param name="isoCode">The ISO code for the language. For .NET, the two-letter language code followed by a dash ("-") and the two-letter country/region code.</param>
        /// <param name="cancellationToken">The cancellation token for the request.</param>
        /// <returns>The asynchronous operation.</returns>
        Task<string> GetAsync(Guid referenceGuid, Guid termGuid, CultureInfo isoCode, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets translations for a reference GUID and a term GUID.
        /// </summary>
        /// <param name="referenceGuid">The reference GUID (Either a model GUID or register GUID).</param>
        /// <param name="termGuid">The GUID for a label.</param>
        /// <param name="cancellationToken">The cancellation token for the request.</param>
        /// <returns>The asynchronous operation.</returns>
        Task<LocalizedString> GetAsync(Guid referenceGuid, Guid termGuid, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets translations for a reference GUID and all the translations for the reference.
        /// </summary>
        /// <param name="referenceGuid">The reference GUID (Either a model GUID or register GUID).</param>
        /// <param name="cancellationToken">The cancellation token for the request.</param>
        /// <returns>The asynchronous operation.</returns>
        Task<IReadOnlyDictionary<Guid, LocalizedString>> GetAsync(Guid referenceGuid, CancellationToken cancellationToken = default);

        /// <summary>
        /// Filters text based on the given text filter request.
        /// </summary>
        /// <param name="termGuids">The term guids to be filtered. If not set the guids will not be a part of the filter.</param>
        /// <param name="isoCodes">The iso codes to be filtered. If not set the iso codes will not be a part of the filter.</param>
        /// <param name="referenceGuids">The reference guids to be filtered. If not set the referenceGuids will not be a part of the filter.</param>
        /// <param name="text">The text to be filtered. If not set the text will not be a part of the filter.</param>
        /// <param name="cancellationToken">The cancellation token for the request.</param>
        /// <returns>The asynchronous operation.</returns>
        Task<LocalizedCollection> FilterAsync(OneOrMany<Guid> termGuids = null, OneOrMany<CultureInfo> isoCodes = null, OneOrMany<Guid> referenceGuids = null, SearchTerm text = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Filters text based on the given text filter request.
        /// </summary>
        /// <param name="filter">The filter request.</param>
        /// <param name="cancellationToken">The cancellation token for the request.</param>
        /// <returns>The asynchronous operation.</returns>
        Task<LocalizedCollection> FilterAsync(FilterTextRequest filter, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a new translation for the term from the given reference.
        /// </summary>
        /// <param name="referenceGuid">The reference GUID (Either a model GUID or register GUID).</param>
        /// <param name="termGuid">The GUID for a label.</param>
        /// <param name="text">The individual text corresponding to the refrence Guid and term Guid passed.</param>
        /// <param name="cancellationToken">The cancellation token for the request.</param>
        /// <returns>The asynchronous operation.</returns>
        Task<LocalizedString> CreateAsync(Guid referenceGuid, Guid termGuid, LocalizedString text, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a new translation for the term from the given reference.
        /// </summary>
        /// <param name="translations">The collection of request to be created.</param>
        /// <param name="cancellationToken">The cancellation token for the request.</param>
        /// <returns>The asynchronous operation.</returns>
        Task<LocalizedCollection> CreateAsync(LocalizedCollection translations, CancellationToken cancellationToken = default);

        /// <summary>
        /// Ensures a translation exists for a reference GUID, a term GUID and a culture.
        /// If a translation for the same culture exists it will be updated.
        /// If a translation for the same culture does not exists it will be created.
        /// </summary>
        /// <param name="referenceGuid">The reference GUID (Either a model GUID or register GUID).</param>
        /// <param name="termGuid">The GUID for a label.</param>
        /// <param name="text">The individual text corresponding to the refrence Guid and term Guid passed.</param>
        /// <param name="cancellationToken">The cancellation token for the request.</param>
        /// <returns>The asynchronous operation.</returns>
        Task<LocalizedString> EnsureAsync(Guid referenceGuid, Guid termGuid, LocalizedString text, CancellationToken cancellationToken = default);

        /// <summary>
        /// Ensures a translation exists for a reference GUID, a term GUID and a culture.
        /// If a translation for the same culture exists it will be updated.
        /// If a translation for the same culture does not exists it will be created.
        /// </summary>
        /// <param name="translations">The collection of translation to be patched.</param>
        /// <param name="cancellationToken">The cancellation token for the request.</param>
        /// <returns>The asynchronous operation.</returns>
        Task<LocalizedCollection> EnsureAsync(LocalizedCollection translations, CancellationToken cancellationToken = default);

        /// <summary>
        /// Patches a collection of translations.
        /// </summary>
        /// <param name="request">The collection of translation to be patched.</param>
        /// <param name="cancellationToken">The cancellation token for the request.</param>
        /// <returns>The asynchronous operation.</returns>
        Task<LocalizedCollection> PatchAsync(LocalizedCollection request, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Patches a translation.
        /// </summary>
        /// <param name="referenceGuid">The reference GUID (Either a model GUID or register GUID).</param>
        /// <param name="termGuid">The GUID for a label.</param>
        /// <param name="text">The individual text corresponding to the refrence Guid and term Guid passed.</param>
        /// <param name="cancellationToken">The cancellation token for the request.</param>
        /// <returns>The asynchronous operation.</returns>
        Task<LocalizedString> PatchAsync(Guid referenceGuid, Guid termGuid, LocalizedString text, CancellationToken cancellationToken = default);
    }
}
