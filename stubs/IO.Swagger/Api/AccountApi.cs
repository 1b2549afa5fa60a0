// Stands in for AccountApi of the generated client of the cloud API (IO.Swagger.Api):
// the account, its speed tests, support tickets and bandwidth, over HTTP.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Calls under /accounts/{accountId}.
    /// </summary>
    public class AccountApi
    {
        private readonly ApiClient _apiClient;

        /// <summary>
        /// Creates the Api with the configuration (base path, key, headers) its requests use.
        /// </summary>
        public AccountApi(Configuration configuration)
        {
            _apiClient = new ApiClient(configuration);
        }

        /// <summary>
        /// GET /accounts/{accountId}
        /// </summary>
        public Task<ApiResponse<AccountsListResponse>> AccountsAccountIdGetAsyncWithHttpInfo(string accountId)
        {
            // The generated Swagger client throws an ApiException with status 400 when a required
            // parameter such as accountId is null; this stub does no such check before building
            // the request.
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/accounts/" + ApiClient.PathParameter(accountId), null, null);
            return _apiClient.SendAsync<AccountsListResponse>("AccountsAccountIdGet", request);
        }

        /// <summary>
        /// POST /accounts/{accountId}
        /// </summary>
        public async Task AccountsAccountIdPostAsync(string accountId, AccountUpdateRequest body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/accounts/" + ApiClient.PathParameter(accountId), null, body);
            await _apiClient.SendAsync<object>("AccountsAccountIdPost", request);
        }

        /// <summary>
        /// GET /accounts/{accountId}/perftests
        /// </summary>
        public async Task<AccountsPerftestListResponse> AccountsAccountIdPerftestsGetAsync(string accountId, int? before = null, int? after = null, string startKey = null)
        {
            var query = new Dictionary<string, object>
            {
                { "before", before },
                { "after", after },
                { "startKey", startKey }
            };
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/accounts/" + ApiClient.PathParameter(accountId) + "/perftests", query, null);
            return (await _apiClient.SendAsync<AccountsPerftestListResponse>("AccountsAccountIdPerftestsGet", request)).Data;
        }

        /// <summary>
        /// POST /accounts/{accountId}/perftests: asks the router for a test.
        /// </summary>
        public async Task AccountsAccountIdPerftestsPostAsync(string accountId, AccountPerftestRequest body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/accounts/" + ApiClient.PathParameter(accountId) + "/perftests", null, body);
            await _apiClient.SendAsync<object>("AccountsAccountIdPerftestsPost", request);
        }

        /// <summary>
        /// GET /accounts/{accountId}/perftests/settings
        /// </summary>
        public async Task<AccountsPerftestSettings> AccountsAccountIdPerftestsSettingsGetAsync(string accountId)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/accounts/" + ApiClient.PathParameter(accountId) + "/perftests/settings", null, null);
            return (await _apiClient.SendAsync<AccountsPerftestSettings>("AccountsAccountIdPerftestsSettingsGet", request)).Data;
        }

        /// <summary>
        /// POST /accounts/{accountId}/perftests/settings. Null members are left out of the body.
        /// </summary>
        public async Task AccountsAccountIdPerftestsSettingsPostAsync(string accountId, AccountsPerftestSettings body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/accounts/" + ApiClient.PathParameter(accountId) + "/perftests/settings", null, body);
            await _apiClient.SendAsync<object>("AccountsAccountIdPerftestsSettingsPost", request);
        }

        /// <summary>
        /// GET /accounts/{accountId}/tickets: one page of tickets.
        /// </summary>
        public async Task<InlineResponse200> AccountsAccountIdTicketsGetAsync(string accountId, string startKey = null, int? limit = null)
        {
            var query = new Dictionary<string, object>
            {
                { "startKey", startKey },
                { "limit", limit }
            };
            var request = _apiClient.CreateRequest(HttpMethod.Get, "/accounts/" + ApiClient.PathParameter(accountId) + "/tickets", query, null);
            return (await _apiClient.SendAsync<InlineResponse200>("AccountsAccountIdTicketsGet", request)).Data;
        }

        /// <summary>
        /// POST /accounts/{accountId}/tickets: opens a ticket.
        /// </summary>
        public async Task<InlineResponse201> AccountsAccountIdTicketsPostAsync(string accountId, TicketCreationRequest body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post, "/accounts/" + ApiClient.PathParameter(accountId) + "/tickets", null, body);
            return (await _apiClient.SendAsync<InlineResponse201>("AccountsAccountIdTicketsPost", request)).Data;
        }

        /// <summary>
        /// GET /accounts/{accountId}/tickets/{ticketId}: one page of the ticket's messages.
        /// </summary>
        public async Task<TicketDetailPage> AccountsAccountIdTicketsTicketIdGetAsync(string accountId, string ticketId, string startKey = null, int? limit = null)
        {
            var query = new Dictionary<string, object>
            {
                { "startKey", startKey },
                { "limit", limit }
            };
            var request = _apiClient.CreateRequest(HttpMethod.Get,
                "/accounts/" + ApiClient.PathParameter(accountId) + "/tickets/" + ApiClient.PathParameter(ticketId), query, null);
            return (await _apiClient.SendAsync<TicketDetailPage>("AccountsAccountIdTicketsTicketIdGet", request)).Data;
        }

        /// <summary>
        /// POST /accounts/{accountId}/tickets/{ticketId}: replies to a ticket.
        /// </summary>
        public async Task<InlineResponse2011> AccountsAccountIdTicketsTicketIdPostAsync(string accountId, string ticketId, TicketReplyCreationRequest body)
        {
            var request = _apiClient.CreateRequest(HttpMethod.Post,
                "/accounts/" + ApiClient.PathParameter(accountId) + "/tickets/" + ApiClient.PathParameter(ticketId), null, body);
            return (await _apiClient.SendAsync<InlineResponse2011>("AccountsAccountIdTicketsTicketIdPost", request)).Data;
        }

        /// <summary>
        /// GET /accounts/{accountId}/bandwidth/{channel}: one page of bandwidth points between
        /// after and before (epoch seconds).
        /// </summary>
        public async Task<InlineResponse2001> AccountsAccountIdBandwidthChannelGetAsync(string accountId, string channel, int? before = null, int? after = null,
            string deviceId = null, string groupId = null, string startKey = null, int? limit = null)
        {
            var query = new Dictionary<string, object>
            {
                { "before", before },
                { "after", after },
                { "deviceId", deviceId },
                { "groupId", groupId },
                { "startKey", startKey },
                { "limit", limit }
            };
            var request = _apiClient.CreateRequest(HttpMethod.Get,
                "/accounts/" + ApiClient.PathParameter(accountId) + "/bandwidth/" + ApiClient.PathParameter(channel), query, null);
            return (await _apiClient.SendAsync<InlineResponse2001>("AccountsAccountIdBandwidthChannelGet", request)).Data;
        }
    }
}
