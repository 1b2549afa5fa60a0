// Stands in for DomainApi of the generated client of the cloud API (IO.Swagger.Api):
// details of a domain, over HTTP.
using System.Net.Http;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Calls under /domains.
    /// </summary>
    public class DomainApi
    {
        private readonly ApiClient _apiClient;

        /// <summary>
        /// Creates the Api with the configuration (base path, key, headers) its requests use.
        /// </summary>
        public DomainApi(Configuration configuration)
        {
            _apiClient = new ApiClient(configuration);
        }

        /// <summary>
        /// GET /domains/{domainName}
        /// </summary>
        public async Task<DomainGetResponse> DomainsDomainNameGetAsync(string domainName)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/domains/" + ApiClient.PathParameter(domainName), null, null);
            return (await _apiClient.SendAsync<DomainGetResponse>("DomainsDomainNameGet", request)).Data;
        }
    }
}
