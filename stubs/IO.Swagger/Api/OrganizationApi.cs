// Stands in for OrganizationApi of the generated client of the cloud API (IO.Swagger.Api):
// organisations and their single sign-on addresses, over HTTP.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Calls under /organizations.
    /// </summary>
    public class OrganizationApi
    {
        private readonly ApiClient _apiClient;

        /// <summary>
        /// Creates the Api with the configuration (base path, key, headers) its requests use.
        /// </summary>
        public OrganizationApi(Configuration configuration)
        {
            _apiClient = new ApiClient(configuration);
        }

        /// <summary>
        /// GET /organizations/{organizationId}
        /// </summary>
        public async Task<OrganizationResponse> OrganizationsOrganizationIdGetAsync(string organizationId)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/organizations/" + ApiClient.PathParameter(organizationId), null, null);
            return (await _apiClient.SendAsync<OrganizationResponse>("OrganizationsOrganizationIdGet", request)).Data;
        }

        /// <summary>
        /// GET /organizations/{organizationId}/ssoredirect: the address that signs the user in
        /// to the organisation for the given action.
        /// </summary>
        public async Task<InlineResponse2002> OrganizationsOrganizationIdSsoredirectGetAsync(string organizationId, string accountId = null, string action = null)
        {
            var query = new Dictionary<string, object>
            {
                { "accountId", accountId },
                { "action", action }
            };
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/organizations/" + ApiClient.PathParameter(organizationId) + "/ssoredirect", query, null);
            return (await _apiClient.SendAsync<InlineResponse2002>("OrganizationsOrganizationIdSsoredirectGet", request)).Data;
        }
    }
}
