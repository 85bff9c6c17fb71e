using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.Legacy;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <summary>
/// Client contract for resolving asset categories between names and identifiers in a given
/// language.
/// </summary>
public interface IAssetCategoryClient
{
    /// <summary>
    /// Resolves the specified asset category names into identifiers.
    /// </summary>
    /// <param name="categoryName">The category names to resolve into identifiers.</param>
    /// <param name="activeLanguage">The active language.</param>
    /// <param name="cancellationToken">An instance of <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>The category identifiers that are valid in this database.</returns>
    Task<Guid> ResolveCategoryByNameAsync(string categoryName, CultureInfo activeLanguage, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Resolves the category id to to the according categroy name translation.
    /// </summary>
    /// <param name="categoryId">The category id to resolve into the name translation.</param>
    /// <param name="activeLanguage">The active language.</param>
    /// <param name="cancellationToken">An instance of <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>The category names according to the given id or null if not found.</returns>
    Task<string> ResolveCategoryByIdAsync(Guid categoryId, CultureInfo activeLanguage, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Returns all Asset Categories.
    /// </summary>
    /// <param name="activeLanguage">The active language.</param>
    /// <param name="cancellationToken">An instance of <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task" /> that represents the asynchronous operation.</returns>
    Task<ICollection<AssetCategoryDto>> GetAllCategoriesAsync(CultureInfo activeLanguage, CancellationToken cancellationToken = default);
}
