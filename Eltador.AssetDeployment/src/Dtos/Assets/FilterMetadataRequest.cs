/*
 * Asset metadata filter. It combines text search on name and description with nested filters for
 * language, category, tag, content provider and access group, plus state and client version.
 */
using Eltador.AssetDeployment.Dtos.AccessGroups;
using Eltador.AssetDeployment.Dtos.Categories;
using Eltador.AssetDeployment.Dtos.ContentProviders;
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.AssetDeployment.Dtos.Tags;
using Eltador.Localization.Dto.Languages;
using Eltador.WebServices;
using Eltador.WebServices.Filters;
using Eltador.WebServices.Serialization;

namespace Eltador.AssetDeployment.Dtos.Assets;

public class FilterMetadataRequest: FilterRequest
{
  public SearchTerm Name { get; set; }

  public SearchTerm Description { get; set; }

  public FilterLanguageRequest Language { get; set; }

  public FilterCategoryRequest Category { get; set; }

  public FilterTagRequest Tag { get; set; }

  public FilterContentProviderRequest ContentProvider { get; set; }

  public FilterAccessGroupRequest AccessGroup { get; set; }

  public OneOrMany<AssetState> State { get; set; }

  /// <summary>
  /// Nullable; the shared serializer settings include a converter for this type.
  /// </summary>
  public EltadorClientVersion? ClientVersion { get; set; }

  /// <summary>
  /// A plain bool, so it is false whenever a caller leaves it unset.
  /// </summary>
  public bool WithAccessCodeOnly { get; set; }
}
