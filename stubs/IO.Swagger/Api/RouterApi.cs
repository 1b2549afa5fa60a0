// Stands in for RouterApi of the generated client of the cloud API (IO.Swagger.Api):
// routers found by pairing code, over HTTP.
using System.Net.Http;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Calls under /routers.
    /// </summary>
    public class RouterApi
    {
        private readonly ApiClient _apiClient;

        /// <summary>
        /// Creates the Api with the configuration (base path, key, headers) its requests use.
        /// </summary>
        public RouterApi(Configuration configuration)
        {
            _apiClient = new ApiClient(configuration);
        }

        /// <summary>
        /// GET /routers/activation/{pairingCode}: the pairing state of a router.
        /// </summary>
        public async Task<InlineResponse2005> RoutersActivationPairingCodeGetAsync(string pairingCode)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/routers/activation/" + ApiClient.PathParameter(pairingCode), null, null);
            return (await _apiClient.SendAsync<InlineResponse2005>("RoutersActivationPairingCodeGet", request)).Data;
        }
    }
}
