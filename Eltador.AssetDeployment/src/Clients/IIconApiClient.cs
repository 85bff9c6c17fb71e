namespace Eltador.AssetDeployment.Clients;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.WebServices;
using Eltador.WebServices.Filters;
using Eltador.AssetDeployment.Dtos.Icons;

/// <summary>
/// Each icon record pairs an app identity with the raw image bytes; reads fetch metadata first and
/// then the image through a separate link, so every read costs at least one extra request per icon
/// that has an image. Implementations may leave the image bytes null when no image is stored or
/// none was supplied.
/// </summary>
public interface IIconApiClient
{
/// <summary>
/// Gets an icon file for the app by its identity.
/// </summary>
/// <param name="guid">
/// The identity of the icon.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current opertion.
/// </param>
/// <returns>
/// An icon for the given app.
/// </returns>
Task<IconResponse> GetAsync(Guid guid, CancellationToken cancellationToken = default);

/// <summary>
/// Downloads all of the icon metadata for the given app identities.
/// </summary>
/// <param name="guids">
/// A collection of app identities.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// A collection of app identities and their associated icons.
/// </returns>
/// <remarks>
/// This operation will associate two API calls per metadata item: 
/// one to pull the metadata and one to pull the icon itself.
/// </remarks>
Task<ICollection<IconResponse>> GetRangeAsync(IEnumerable<Guid> guids, CancellationToken cancellationToken = default);

/// <summary>
/// Filters a set of icons.
/// </summary>
/// <param name="filter">
/// The filter to apply to the set.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// The set of app identities associated with the icons.
/// </returns>
Task<ICollection<Guid>> GetKeysAsync(FilterRequest filter, CancellationToken cancellationToken = default);

/// <summary>
/// Gets all of the icons in the current set of icons.
/// </summary>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// The set of all icons.
/// </returns>
Task<ICollection<IconResponse>> GetAllAsync(CancellationToken cancellationToken = default);

/// <summary>
/// Filters a set of icons.
/// </summary>
/// <param name="filter">
/// The filter to apply to the set.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// The set of icons from applying the filter.
/// </returns>
Task<ICollection<IconResponse>> FilterAsync(FilterRequest filter, CancellationToken cancellationToken = default);

/// <summary>
/// Gets a page of icons.
/// </summary>
/// <param name="pageOptions">
/// The options for the page.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// The set of icons from reading the given page.
/// </returns>
Task<PaginationResult<IconResponse>> PageAsync(PageOptions pageOptions, CancellationToken cancellationToken = default);

/// <summary>
/// Filters and gets a page of icons.
/// </summary>
/// <param name="filter">
/// The filter to apply to the set.
/// </param>
/// <param name="pageOptions">
/// The options for the page.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// The set of icons from reading the given page.
/// </returns>
Task<PaginationResult<IconResponse>> PageAsync(FilterRequest filter, PageOptions pageOptions, CancellationToken cancellationToken = default);

/// <summary>
/// Creates a new icon for an app.
/// </summary>
/// <param name="request">
/// The options for creating the new icon.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// The created icon.
/// </returns>
Task<IconResponse> CreateAsync(EnsureIconRequest request, CancellationToken cancellationToken = default);

/// <summary>
/// Creates a new icon for each of the apps associated with the given requests.
/// </summary>
/// <param name="requests">
/// The options for creating the new icons.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// The created icons.
/// </returns>
Task<ICollection<IconResponse>> CreateRangeAsync(IEnumerable<EnsureIconRequest> requests, CancellationToken cancellationToken = default);

/// <summary>
/// Ensures an icon exists for the given app.
/// </summary>
/// <param name="request">
/// The options for ensuring the icon.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// The ensured icon.
/// </returns>
Task<IconResponse> EnsureAsync(EnsureIconRequest request, CancellationToken cancellationToken = default);

/// <summary>
/// Ensures an icon exists for each of the apps for the given requests.
/// </summary>
/// <param name="requests">
/// The options for ensuring the icon.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// The ensured icons.
/// </returns>
Task<ICollection<IconResponse>> EnsureRangeAsync(IEnumerable<EnsureIconRequest> requests, CancellationToken cancellationToken = default);

/// <summary>
/// Patches an existing icon for the given app.
/// </summary>
/// <param name="request">
/// The options for updating the icon.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// The updated icon.
/// </returns>
Task<IconResponse> PatchAsync(EnsureIconRequest request, CancellationToken cancellationToken = default);

/// <summary>
/// Patches an existing icon for each of the apps for the given requests.
/// </summary>
/// <param name="requests">
/// The options for updating the icons.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// The updated icons.
/// </returns>
Task<ICollection<IconResponse>> PatchRangeAsync(IEnumerable<EnsureIconRequest> requests, CancellationToken cancellationToken = default);

/// <summary>
/// Deletes an icon.
/// </summary>
/// <param name="guid">
/// The app identity for which to delete the icon.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// A flag for whether the icon was deleted.
/// </returns>
Task<bool> DeleteAsync(Guid guid, CancellationToken cancellationToken = default);

/// <summary>
/// Deletes a collection of icons.
/// </summary>
/// <param name="guids">
/// A collection of app identities for which to delete icons.
/// </param>
/// <param name="cancellationToken">
/// The token to cancel the current operation.
/// </param>
/// <returns>
/// A count of deleted icons.
/// </returns>
Task<int> DeleteRangeAsync(IEnumerable<Guid> guids, CancellationToken cancellationToken = default);
}
