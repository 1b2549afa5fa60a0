// Stands in for AuthApi of the generated client of the cloud API (IO.Swagger.Api):
// sign-in of a user, over HTTP.
using System.Net.Http;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Calls under /authenticate.
    /// </summary>
    public class AuthApi
    {
        private readonly ApiClient _apiClient;

        /// <summary>
        /// Creates the Api with the configuration (base path, key, headers) its requests use.
        /// </summary>
        public AuthApi(Configuration configuration)
        {
            _apiClient = new ApiClient(configuration);
        }

        /// <summary>
        /// POST /authenticate: signs a user in and returns the user's key.
        /// </summary>
        public async Task<AuthenticateResponse> AuthenticatePostAsync(AuthenticateRequest body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/authenticate", null, body);
            return (await _apiClient.SendAsync<AuthenticateResponse>("AuthenticatePost", request)).Data;
        }
    }
}
