// Stands in for GroupApi of the generated client of the cloud API (IO.Swagger.Api):
// groups of devices and their avatars, over HTTP.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Calls under /groups.
    /// </summary>
    public class GroupApi
    {
        private readonly ApiClient _apiClient;

        /// <summary>
        /// Creates the Api with the configuration (base path, key, headers) its requests use.
        /// </summary>
        public GroupApi(Configuration configuration)
        {
            _apiClient = new ApiClient(configuration);
        }

        /// <summary>
        /// GET /groups?accountId=: the groups of an account.
        /// </summary>
        public Task<ApiResponse<Collection<CommonGroupResponse>>> GroupsGetAsyncWithHttpInfo(string accountId)
        {
            var query = new Dictionary<string, object>
            {
                { "accountId", accountId }
            };
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/groups", query, null);
            return _apiClient.SendAsync<Collection<CommonGroupResponse>>("GroupsGet", request);
        }

        /// <summary>
        /// POST /groups: creates a group.
        /// </summary>
        public async Task GroupsPostAsync(GroupCreateRequest body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/groups", null, body);
            await _apiClient.SendAsync<object>("GroupsPost", request);
        }

        /// <summary>
        /// GET /groups/{id}: an array holding the group.
        /// </summary>
        public async Task<Collection<CommonGroupResponse>> GroupsIdGetAsync(string id)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/groups/" + ApiClient.PathParameter(id), null, null);
            return (await _apiClient.SendAsync<Collection<CommonGroupResponse>>("GroupsIdGet", request)).Data;
        }

        /// <summary>
        /// POST /groups/{id}: renames the group. Null members are left out of the body.
        /// </summary>
        public async Task GroupsIdPostAsync(string id, GroupUpdateRequest body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/groups/" + ApiClient.PathParameter(id), null, body);
            await _apiClient.SendAsync<object>("GroupsIdPost", request);
        }

        /// <summary>
        /// DELETE /groups/{id}
        /// </summary>
        public async Task GroupsIdDeleteAsync(string id)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Delete, "/groups/" + ApiClient.PathParameter(id), null, null);
            await _apiClient.SendAsync<object>("GroupsIdDelete", request);
        }

        /// <summary>
        /// POST /groups/{id}/avatar: uploads the picture as the multipart/form-data part "file".
        /// </summary>
        public async Task GroupsIdAvatarPostAsync(string id, Stream file)
        {
            var fileContent = new StreamContent(file);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            var content = new MultipartFormDataContent();
            content.Add(fileContent, "file", "file");
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/groups/" + ApiClient.PathParameter(id) + "/avatar", null, null, content);
            await _apiClient.SendAsync<object>("GroupsIdAvatarPost", request);
        }
    }
}
