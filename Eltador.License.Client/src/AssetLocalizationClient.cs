/*
 * Implements ILocalizationService as thin HTTP calls under one base address. Each method resolves
 * a relative path, looked up from StringTable by a numeric key, against BaseUri, then awaits
 * HttpRequests. The three reads use the Unauthorized client and the three updates use the
 * Authorized client. The only state is the two injected objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Eltador.AssetManagement;
namespace LicenseClient {
    public class AssetLocalizationClient: ILocalizationService {
    private readonly ClientSettings settings;
    private readonly HttpClients httpClients;
    public AssetLocalizationClient(HttpClients clients, ClientSettings clientSettings) {
    this.settings = clientSettings;
    this.httpClients = clients;
}
    private System.Uri BaseUri { get { return new System.Uri(settings.Uri, StringTable.GetString(5455)); } }
    public async System.Threading.Tasks.Task<ICollection<DefaultAssetLocalizationDto>> GetDefaultAssetLocalizations() {
    var uri = new System.Uri(BaseUri, StringTable.GetString(7494));
    // ConfigureAwait(false) lets the continuation run without the caller's synchronization
    // context.
    return await HttpRequests.GetAsync<ICollection<DefaultAssetLocalizationDto>>(httpClients.Unauthorized, uri).ConfigureAwait(false);
}
    public async System.Threading.Tasks.Task<ICollection<DefaultLocalizationDto>> GetDefaultLocalizations() {
    var uri = new System.Uri(BaseUri, StringTable.GetString(7549));
    return await HttpRequests.GetAsync<ICollection<DefaultLocalizationDto>>(httpClients.Unauthorized, uri).ConfigureAwait(false);
}
    public async System.Threading.Tasks.Task<ICollection<DefaultLocalizationDto>> GetFallbackLocalizations() {
    var uri = new System.Uri(BaseUri, StringTable.GetString(7610));
    return await HttpRequests.GetAsync<ICollection<DefaultLocalizationDto>>(httpClients.Unauthorized, uri).ConfigureAwait(false);
}
    public async System.Threading.Tasks.Task<UpdateAssetLocalizationResponse> UpdateAssetLocalization(UpdateAssetLocalizationRequest request) {
    var uri = new System.Uri(BaseUri, StringTable.GetString(7661));
    // The request object is passed to PostAsync as the body, and the reply is read as
    // UpdateAssetLocalizationResponse.
    return await HttpRequests.PostAsync<UpdateAssetLocalizationResponse>(httpClients.Authorized, uri, request).ConfigureAwait(false);
}
    public async System.Threading.Tasks.Task<UpdateAssetLocalizationResponse> UpdateAssetLocalizations(ICollection<LocalizationTargetDto> targets) {
    var uri = new System.Uri(BaseUri, StringTable.GetString(7769));
    return await HttpRequests.PostAsync<UpdateAssetLocalizationResponse>(httpClients.Authorized, uri, targets).ConfigureAwait(false);
}
    /// <summary>
    /// Same shape as UpdateAssetLocalizations and the same response type, but a different path key.
    /// </summary>
    public async System.Threading.Tasks.Task<UpdateAssetLocalizationResponse> UpdateLocalizationTargets(ICollection<LocalizationTargetDto> targetList) {
    var uri = new System.Uri(BaseUri, StringTable.GetString(7712));
    return await HttpRequests.PostAsync<UpdateAssetLocalizationResponse>(httpClients.Authorized, uri, targetList).ConfigureAwait(false);
}
}
}
