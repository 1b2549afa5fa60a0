// Stands in for CategoryApi of the generated client of the cloud API (IO.Swagger.Api):
// the categories of domains, over HTTP.
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Calls under /categories.
    /// </summary>
    public class CategoryApi
    {
        private readonly ApiClient _apiClient;

        /// <summary>
        /// Creates the Api with the configuration (base path, key, headers) its requests use.
        /// </summary>
        public CategoryApi(Configuration configuration)
        {
            _apiClient = new ApiClient(configuration);
        }

        /// <summary>
        /// GET /categories
        /// </summary>
        public async Task<Collection<CategoriesListResponse>> CategoriesGetAsync()
        {
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/categories", null, null);
            return (await _apiClient.SendAsync<Collection<CategoriesListResponse>>("CategoriesGet", request)).Data;
        }
    }
}
