// Stands in for VisitsApi of the generated client of the cloud API (IO.Swagger.Api):
// the browsing history (visits) of the devices, over HTTP.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Calls under /visits.
    /// </summary>
    public class VisitsApi
    {
        private readonly ApiClient _apiClient;

        /// <summary>
        /// Creates the Api with the configuration (base path, key, headers) its requests use.
        /// </summary>
        public VisitsApi(Configuration configuration)
        {
            _apiClient = new ApiClient(configuration);
        }

        /// <summary>
        /// GET /visits: one page of visits. Every filter is optional; null ones are not sent.
        /// </summary>
        public async Task<VisitsListResponse> VisitsGetAsync(string categoryId = null, string deviceId = null, string domain = null, string groupId = null,
            string type = null, string noise = null, string before = null, string after = null, string direction = null, string limit = null, string startKey = null)
        {
            var query = new Dictionary<string, object>
            {
                { "categoryId", categoryId },
                { "deviceId", deviceId },
                { "domain", domain },
                { "groupId", groupId },
                { "type", type },
                { "noise", noise },
                { "before", before },
                { "after", after },
                { "direction", direction },
                { "limit", limit },
                { "startKey", startKey }
            };
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/visits", query, null);
            return (await _apiClient.SendAsync<VisitsListResponse>("VisitsGet", request)).Data;
        }
    }
}
