using Eltador.AssetDeployment.Dtos.Categories;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

public interface ICategoryApiClient : ICrudApiClient<CategoryResponse, EnsureCategoryRequest, FilterCategoryRequest>
{
}
