// Stands in for UserApi of the generated client of the cloud API (IO.Swagger.Api):
// the signed-in user and email availability, over HTTP.
using System.Net.Http;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Calls under /user and /users.
    /// </summary>
    public class UserApi
    {
        private readonly ApiClient _apiClient;

        /// <summary>
        /// Creates the Api with the configuration (base path, key, headers) its requests use.
        /// </summary>
        public UserApi(Configuration configuration)
        {
            _apiClient = new ApiClient(configuration);
        }

        /// <summary>
        /// GET /user: the user whose key the configuration holds.
        /// </summary>
        public async Task<CommonUserReturn> UserGetAsync()
        {
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/user", null, null);
            return (await _apiClient.SendAsync<CommonUserReturn>("UserGet", request)).Data;
        }

        /// <summary>
        /// GET /users/email/{email}: whether an email address is still free.
        /// </summary>
        public async Task<EmailAvailabilityReturn> UsersEmailEmailGetAsync(string email)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/users/email/" + ApiClient.PathParameter(email), null, null);
            return (await _apiClient.SendAsync<EmailAvailabilityReturn>("UsersEmailEmailGet", request)).Data;
        }
    }
}
