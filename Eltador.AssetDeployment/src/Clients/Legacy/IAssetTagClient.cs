using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.Legacy;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <summary>
/// Contract for tag lookups by name and by identifier in a given language.
/// </summary>
public interface IAssetTagClient
{
    /// <summary>
    /// Resolves the specified asset tag names into identifiers.
    /// </summary>
    /// <param name="tags">The tag names to resolve into identifiers.</param>
    /// <param name="language">The language.</param>
    /// <param name="cancellationToken">An instance of <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>The tag identifiers that are valid in this database.</returns>
    Task<ICollection<Guid>> ResolveTagsByNameAsync(ICollection<string> tags, CultureInfo language, CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolves the asset tags id to according tag name translation.
    /// </summary>
    /// <param name="keys">The tag ids.</param>
    /// <param name="language">The language.</param>
    /// <param name="cancellationToken">An instance of <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>The resolved tags.</returns>
    Task<ICollection<string>> ResolveTagsByIdAsync(ICollection<Guid> keys, CultureInfo language, CancellationToken cancellationToken = default);


    /// <summary>
    /// Returns all Asset Tags.
    /// </summary>
    /// <param name="language">The active language.</param>
    /// <param name="cancellationToken">An instance of <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task" /> that represents the asynchronous operation.</returns>
    Task<IDictionary<Guid, AssetTagDto>> GetAllTagsAsync(CultureInfo language, CancellationToken cancellationToken = default);
}
