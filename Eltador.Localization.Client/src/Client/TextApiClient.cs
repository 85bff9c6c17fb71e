/*
 * Shared base for the text clients, which differ only in the base path they pass in. It extends
 * the generic CRUD client for TextResponse with a clone call. It also adds a filter overload that
 * builds a FilterTextRequest from separate arguments and hands it to the overload that takes a
 * filter object.
 */
using Eltador.Authentication;
using Eltador.Localization.Dto;
using Eltador.Localization.Dto.Languages;
using Eltador.Localization.Dto.Terms;
using Eltador.Localization.Dto.Texts;
using Eltador.WebServices;
using System.Globalization;

namespace Eltador.Localization.Client;

public abstract class TextApiClientBase : CrudApiClient<TextResponse, EnsureTextRequest, FilterTextRequest>, ITextApiClient
{
    protected TextApiClientBase(IHttpProviders httpProviders, IWebServiceEndpoint endpoint, string relativeUri)
        : base(httpProviders, endpoint, relativeUri) =>
        UseOptions(LocalizationWebServiceOptions.ApiClientOptions);
    /// <summary>
    /// Posts a CloneTextRequest to the clone sub-path, with referenceGuid mapped to
    /// SourceReferenceGuid and targetReferenceGuid mapped to TargetReferenceGuid. The reply is read
    /// as a collection of TextResponse.
    /// </summary>
    public async Task<ICollection<TextResponse>> CloneAsync(Guid referenceGuid, Guid targetReferenceGuid, CancellationToken cancellationToken = default)
    {
        CloneTextRequest request = new()
        {
            SourceReferenceGuid = referenceGuid,
            TargetReferenceGuid = targetReferenceGuid
        };
        return await Authorized.PostAsync<ICollection<TextResponse>>(request, "clone", cancellationToken).ConfigureAwait(false);
    }
    public async Task<ICollection<TextResponse>> FilterAsync(SearchTerm text, OneOrMany<Guid> termGuids = null, OneOrMany<CultureInfo> isoCodes = null, OneOrMany<Guid> referenceGuids = null, CancellationToken cancellationToken = default)
    {
        // The term and language sub-filters are always created, even when termGuids or isoCodes is
        // null, so the filter holds sub-filters with null lists rather than null sub-filters.
        // Unlike the translation clients, the search text here comes first and is required.
        FilterTextRequest filter = new()
        {
            ReferenceGuids = referenceGuids,
            Terms = new FilterTermRequest { Guids = termGuids },
            Languages = new FilterLanguageRequest { IsoCodes = isoCodes },
            Texts = text,
        };
        return await FilterAsync(filter, cancellationToken).ConfigureAwait(false);
    }
}

public interface ITextApiClient : ICrudApiClient<TextResponse, EnsureTextRequest, FilterTextRequest>
{
    Task<ICollection<TextResponse>> CloneAsync(Guid referenceGuid, Guid targetReferenceGuid, CancellationToken cancellationToken = default);
    Task<ICollection<TextResponse>> FilterAsync(SearchTerm text, OneOrMany<Guid> termGuids = null, OneOrMany<CultureInfo> isoCodes = null, OneOrMany<Guid> referenceGuids = null, CancellationToken cancellationToken = default);
}
