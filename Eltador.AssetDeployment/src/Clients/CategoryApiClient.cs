/*
 * Provides create, read, update and delete calls for categories at v1/categories/ through the
 * generic CRUD base, adding only the shared deployment client options.
 */
using Eltador.AssetDeployment.Dtos.Categories;
using Eltador.Authentication;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

public class CategoryApiClient : CrudApiClient<CategoryResponse, EnsureCategoryRequest, FilterCategoryRequest>, ICategoryApiClient
{
    public CategoryApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
        : base(httpProviders, endpoint, "v1/categories/")
    {
        this.UseOptions(AssetDeploymentWebServiceOptions.ApiClientOptions);
    }
}
