/*
 * Wraps the generated Swagger API calls the app uses, plus raw HTTP calls for router settings,
 * behind IDataFactory. Each call picks one of three shared Configuration objects from
 * ApiConfigStore by CredType. Those objects are built once and carry whatever API key
 * SetUserAPICredentials or SetDeviceAPICredentials last stored. Group-changing methods read the
 * cached "User" from the session service for its account id, then refetch the groups and store
 * them under the "Groups" key. Some reads retry through TryApiCallAsync, and several methods turn
 * an ApiException into status 500 with a fixed message.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Newtonsoft.Json;
using BrivoNex.Helpers;
using BrivoNex.CustomClasses.Ingress;
using System.Net;

namespace BrivoNex.Services
{
    public class DataFactory : IDataFactory
    {
        /// <summary>
        /// Session service behind the "User" and "Groups" cache entries, and the source of the
        /// "UserAPIKey" value that the raw HTTP helpers send.
        /// </summary>
        private ISessionService _session;
        /// <summary>
        /// One HttpClient per DataFactory, shared by _HttpGet and _HttpPost; the generated API
        /// classes are never handed this client.
        /// </summary>
        private HttpClient client = new HttpClient();

        public DataFactory(ISessionService session)
        {
            _session = session;
        }

        /// <summary>
        /// Sends uptime and version in a single heartbeat request; API failures reach the caller
        /// unchanged.
        /// </summary>
        public async Task DeviceHeartbeat(int uptime, string version, CredType credType)
        {
            DeviceHeartbeatRequest body = new DeviceHeartbeatRequest(uptime, version);
            await new DeviceApi(GetApiConfig(credType)).DevicesHeartbeatPostAsync(body);
        }

        /// <summary>
        /// Writes the key into the shared USER Configuration under "X-API-KEY", so every later
        /// CredType.USER call from any DataFactory sends it; the Configuration is created here if
        /// none exists yet.
        /// </summary>
        public void SetUserAPICredentials(string userAPIKey)
        {
            ApiConfigStore.GetUserAuthenticated().ApiKey[ApiConfigStore.apiKeyProp] = userAPIKey;           
        }

        /// <summary>
        /// Same as SetUserAPICredentials, but for the DEVICE Configuration used by CredType.DEVICE
        /// calls.
        /// </summary>
        public void SetDeviceAPICredentials(string deviceAPIKey)
        {
            ApiConfigStore.GetDeviceAuthenticated().ApiKey[ApiConfigStore.apiKeyProp] = deviceAPIKey;
        }

        /// <summary>
        /// Uses the WithHttpInfo variant and returns only its Data; any exception is rethrown to
        /// the caller.
        /// </summary>
        public async Task<AccountsListResponse> GetAccountAsync(string id, CredType credType)
        {
            try
            {
                ApiResponse<AccountsListResponse> response = await new IO.Swagger.Api.AccountApi(GetApiConfig(credType)).AccountsAccountIdGetAsyncWithHttpInfo(id);
                return (response.Data);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Passes pc unchanged to RoutersActivationPairingCodeGetAsync, with no retry and no error
        /// wrapping.
        /// </summary>
        public async Task<InlineResponse2005> GetRouterInfoAsync(string pc, CredType credType)
        {
            return (await new RouterApi(GetApiConfig(credType)).RoutersActivationPairingCodeGetAsync(pc));
        }

        /// <summary>
        /// Goes through TryApiCallAsync with 3 retries. A server that keeps failing is called four
        /// times, with about six seconds of pauses in all, before the last error is thrown. The
        /// three nulls fill the client call's remaining parameters.
        /// </summary>
        public async Task<AccountsPerftestListResponse> ListAllSpeedTestsAsync(string id, CredType credType)
        {
            return await TryApiCallAsync(
                () => new AccountApi(GetApiConfig(credType)).AccountsAccountIdPerftestsGetAsync(id, null, null, null), 3, 0);
        }

        public async Task UpdateAccountAsync(string id, AccountUpdateRequest req, CredType credType)
        {
            var api = new AccountApi(GetApiConfig(credType));
            try {
                await api.AccountsAccountIdPostAsync(id, req);
            }
            catch (ApiException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// startKey and limit pass through unchanged to the list call.
        /// </summary>
        public async Task<InlineResponse200> ListAllTicketsAsync(String id, String startKey, int? limit, CredType credType)
        {
            return (await new AccountApi(GetApiConfig(credType)).AccountsAccountIdTicketsGetAsync(id, startKey, limit));
        }
        /// <summary>
        /// Fetches the details of one ticket, paged by the same startKey and limit pair as
        /// ListAllTicketsAsync.
        /// </summary>
        public async Task<TicketDetailPage> GetTicketsDetailsAsync(String accountId, String ticketId, String startKey, int? limit, CredType credType)
        {
            return (await new AccountApi(GetApiConfig(credType)).AccountsAccountIdTicketsTicketIdGetAsync(accountId, ticketId, startKey, limit));
        }
        /// <summary>
        /// Builds a TicketCreationRequest from subject and body, posts it under accountId and
        /// returns the API's creation response.
        /// </summary>
        public async Task<InlineResponse201> CreateNewTicketAsync(String accountId, String subject, String body, CredType credType)
        {
            var req = new AccountApi(GetApiConfig(credType));
            var details = new TicketCreationRequest(subject, body);
            return (await req.AccountsAccountIdTicketsPostAsync(accountId, details));
        }
        /// <summary>
        /// Wraps body in a TicketReplyCreationRequest and posts it to the given ticket under
        /// accountId.
        /// </summary>
        public async Task<InlineResponse2011> ReplyToTicketAsync(String accountId, String ticketId, String body, CredType credType)
        {
            var req = new AccountApi(GetApiConfig(credType));
            var ticket = new TicketReplyCreationRequest(body);
            return (await req.AccountsAccountIdTicketsTicketIdPostAsync(accountId, ticketId, ticket));
        }
        /// <summary>
        /// Fetches with up to 3 retries. A final ApiException becomes status 500 "Could not get
        /// Groups."; other exceptions are rethrown as they are. Every group refresh in this class
        /// goes through this method.
        /// </summary>
        public async Task<Collection<CommonGroupResponse>> GetGroups(string id, CredType credType)
        {
            try
            {
                ApiResponse<Collection<CommonGroupResponse>> response = await TryApiCallAsync(() => new GroupApi(GetApiConfig(credType)).GroupsGetAsyncWithHttpInfo(id), 3, 0);
                return response.Data;
            }
            catch (Exception e)
            {
                if (e is ApiException)
                {
                    throw new ApiException(500, "Could not get Groups.");
                }
                throw e;
            }
        }

        /// <summary>
        /// Makes an API call and awaits it, making it again after a failure as the two counters allow.
        /// </summary>
        private async Task<T> TryApiCallAsync<T>(Func<Task<T>> apiCall, int? retryNumTimes, int? timesRetriedAlready)
        {
            try
            {
                return await apiCall();
            }
            catch (Exception e)
            {
                // Retrying needs a positive retryNumTimes; with null or 0, the first failure is
                // rethrown at once.
                if (retryNumTimes != null && retryNumTimes > 0)
                {
                    // timesRetriedAlready counts the retries already done, and null counts as 0.
                    // With retryNumTimes 3 and 0 done, failures recurse with 1, 2 and 3. The
                    // attempt made at 3 fails this test, so apiCall runs four times in all and the
                    // fourth error is thrown.
                    if (timesRetriedAlready == null || timesRetriedAlready < retryNumTimes)
                    {
                        try {
                            // Waits 2000 ms before each retry. A failure inside the recursive call
                            // comes out of it and is rethrown up through each level.
                            await Task.Delay(2000);
                            return await TryApiCallAsync(apiCall, retryNumTimes, (timesRetriedAlready ?? 0) + 1);
                        }
                        catch (Exception oe)
                        {
                            throw oe;
                        }
                    }
                }
                throw e;
            }
        }

        public async Task<DomainGetResponse> GetDomainDetailsAsync(string domainName, CredType credType)
        {
            try
            {
                return await new DomainApi(GetApiConfig(credType)).DomainsDomainNameGetAsync(domainName);
            }
            catch (ApiException e)
            {
                try
                {
                    // The ApiException thrown here is caught at once by the catch below. So every
                    // ApiException from the lookup reaches the caller as status 500 "Could not get
                    // Domain details.", and other exceptions pass through untouched.
                    throw new ApiException(e.ErrorCode, "Could not get Domain details.");
                }
                catch (Exception)
                {
                    throw new ApiException(500, "Could not get Domain details.");
                }
            }
        }

        /// <summary>
        /// Reads the user tied to the chosen credentials; the group methods take its AccountId from
        /// the cached copy of this result.
        /// </summary>
        public async Task<CommonUserReturn> GetAuthenticatedUser(CredType credType)
        {
            try
            {
                return await new UserApi(GetApiConfig(credType)).UserGetAsync();
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Wraps the single MAC in a one-item collection, the form the authenticate request takes,
        /// and returns the ApiKey from the response. Storing the key is left to the caller, for
        /// example through SetDeviceAPICredentials.
        /// </summary>
        public async Task<string> GetDeviceAPIKeyAsync(string MAC, CredType credType)
        {
            Collection<string> mac = new Collection<string>();
            mac.Add(MAC);
            DeviceAuthenticateRequest req = new DeviceAuthenticateRequest(mac);
            DeviceAuthenticateResponse response = await new DeviceApi(GetApiConfig(credType)).AuthenticateDevicePostAsync(req);

            return response.ApiKey;
        }

        public async Task<EmailAvailabilityReturn> CheckStatusOfUserEmailAsync(string email, CredType credType)
        {
            return await new UserApi(GetApiConfig(credType)).UsersEmailEmailGetAsync(email);
        }

        /// <summary>
        /// Remember is always sent as true, and the response is returned without any key being
        /// stored here.
        /// </summary>
        public async Task<AuthenticateResponse> AuthenticateUserAsync(string email, string password, CredType credType)
        {
            AuthenticateRequest user = new AuthenticateRequest();
            user.Email = email;
            user.Password = password;
            user.Remember = true;

            return await new AuthApi(GetApiConfig(credType)).AuthenticatePostAsync(user);
        }

        /// <summary>
        /// Posts the device update, then refreshes "Groups" for the user's account. An ApiException
        /// from the update or from the user or group fetches becomes status 500 "Couldn't update
        /// the device.".
        /// </summary>
        public async Task UpdateDevice(string id, string groupId, string name, bool? enabled, bool? isVisible, bool? doNotTrack, CredType credType)
        {
            try
            {
                DeviceUpdateRequest req = new DeviceUpdateRequest(groupId, name, enabled, isVisible, doNotTrack);
                await new DeviceApi(GetApiConfig(credType)).DevicesIdPostAsyncWithHttpInfo(id, req);
                // GetAuthenticatedUser(credType) is evaluated as an argument, so its request
                // starts even when the session answers from its cache.
                var me = await _session.GetCachedAsync<CommonUserReturn>("User", GetAuthenticatedUser(credType), null, false);
                _session.GetCachedAsync<Collection<CommonGroupResponse>>("Groups", GetGroups(me.AccountId, credType)
                    , 84000, true);
            }
            catch (ApiException)
            {
                throw new ApiException(500, "Couldn't update the device.");
            }
        }

        /// <summary>
        /// Follows the same steps as UpdateDevice, but waits for the group refresh to finish and
        /// returns the raw ApiResponse of the update.
        /// </summary>
        public async Task<ApiResponse<object>> UpdateDeviceAsync(string id, string groupId, string name, bool? enabled, bool? isVisible, bool? doNotTrack, CredType credType)
        {
            try
            {
                DeviceUpdateRequest req = new DeviceUpdateRequest(groupId, name, enabled, isVisible, doNotTrack);
                var response = await new DeviceApi(GetApiConfig(credType)).DevicesIdPostAsyncWithHttpInfo(id, req);
                // As in UpdateDevice, the cached "Groups" are refreshed, so their readers see the change.
                var me = await _session.GetCachedAsync<CommonUserReturn>("User", GetAuthenticatedUser(credType), null, false);
                await _session.GetCachedAsync<Collection<CommonGroupResponse>>("Groups", GetGroups(me.AccountId, credType), 84000, true);
                return response;
            }
            catch (ApiException)
            {
                throw new ApiException(500, "Couldn't update the device.");
            }
        }

        public async Task<VisitsListResponse> GetVisitsAsync(
                string categoryId, 
                string deviceId, 
                string domain, 
                string groupId, 
                string type, 
                bool? noise, 
                decimal? before, 
                decimal? after, 
                string direction, 
                decimal? limit,
                 string startKey,
                 CredType credType)
        {
            try
            {
                // VisitsGetAsync takes text, so each nullable filter is turned into a string; a
                // null stays null and is passed as null.
                string noiseString = null;
                string beforeString = null;
                string afterString = null;
                string limitString = null;
                if (noise != null)
                {
                    // Gives lowercase "true" or "false", unlike bool.ToString(), which yields
                    // "True".
                    if (noise == true)
                        noiseString = "true";
                    else
                        noiseString = "false";
                }
                if (before != null)
                    beforeString = before.ToString();
                if (after != null)
                    afterString = after.ToString();
                if (limit != null)
                    limitString = limit.ToString();
                return await new VisitsApi(GetApiConfig(credType)).VisitsGetAsync(
                    categoryId, deviceId, domain, groupId, type, 
                    noiseString, beforeString, afterString, direction, limitString, startKey);
            }
            catch (ApiException e)
            {
                // Status 429 is rethrown with its code intact, so callers still see the
                // too-many-requests status. Every other API error becomes 500 "Couldn't get all
                // visits.".
                if(e.ErrorCode == 429)
                {
                    throw e;
                }
                throw new ApiException(500, "Couldn't get all visits.");
            }
        }

        /// <summary>
        /// A null stream skips both the upload and the cache update. The refreshed list is stored
        /// with SetCache rather than through GetCachedAsync.
        /// </summary>
        public async Task UpdateGroupAvatarAsync(string groupID, Stream stream, CredType credType)
        {
            if (stream != null)
            {
                await new GroupApi(GetApiConfig(credType)).GroupsIdAvatarPostAsync(groupID, stream);
                // As after a rename, the cached "Groups" are replaced, so their tiles show the new picture.
                var me = await _session.GetCachedAsync<CommonUserReturn>("User", GetAuthenticatedUser(credType), null, false);
                _session.SetCache<Collection<CommonGroupResponse>>("Groups", await GetGroups(me.AccountId, credType), 500);
            }
        }
    
        public async Task<Collection<CommonGroupResponse>> UpdateGroupAsync(string groupID, string name, CredType credType)
        {
            // A null or empty name skips the rename, yet the group list is still refetched, cached
            // under "Groups" and returned. So the method also serves as a plain refresh.
            if (name != null && name != "")
            {
                GroupUpdateRequest update = new GroupUpdateRequest(name, null);
                await new GroupApi(GetApiConfig(credType)).GroupsIdPostAsync(groupID, update);
            }
            var me = await _session.GetCachedAsync<CommonUserReturn>("User", GetAuthenticatedUser(credType), null, false);
            var groups = await GetGroups(me.AccountId, credType);
            _session.SetCache<Collection<CommonGroupResponse>>("Groups", groups, 500);
            return groups;
        }

        /// <summary>
        /// Follows the UpdateGroupAsync pattern: a null or empty id sends no delete, but the groups
        /// are still refreshed, cached and returned.
        /// </summary>
        public async Task<Collection<CommonGroupResponse>> DeleteGroupAsync(string id, CredType credType)
        {
            // Delete the group
            if (id != null && id != "")
            {
                await new GroupApi(GetApiConfig(credType)).GroupsIdDeleteAsync(id);
            }
            var me = await _session.GetCachedAsync<CommonUserReturn>("User", GetAuthenticatedUser(credType), null, false);
            var groups = await GetGroups(me.AccountId, credType);
            _session.SetCache<Collection<CommonGroupResponse>>("Groups", groups, 500);
            return groups;
        }
    
        public async Task<CommonGroupResponse> GetGroupAsync(string id, CredType credType)
        {
            // The endpoint returns a collection, and only its first entry is used; an empty
            // collection makes the indexer throw ArgumentOutOfRangeException.
            var collection = await new GroupApi(GetApiConfig(credType)).GroupsIdGetAsync(id);
            return collection[0];
        }

        /// <summary>
        /// ID goes into the create request and also serves as the account id for the refetched
        /// group list. The other group methods take that account id from the cached "User" instead.
        /// </summary>
        public async Task CreateGroupAsync(string ID, string name, CredType credType)
        {
            GroupCreateRequest req = new GroupCreateRequest(ID, name);
            await new GroupApi(GetApiConfig(credType)).GroupsPostAsync(req);
            // As after a rename or delete, the cached "Groups" entry is replaced with the fresh
            // list, so readers of the cache see the new group.
            _session.SetCache<Collection<CommonGroupResponse>>("Groups", await GetGroups(ID, credType), 500);
        }

        /// <summary>
        /// Runs synchronously. It returns false only for an ApiException; any other exception
        /// reaches the caller.
        /// </summary>
        public bool SendTamperNotification(CredType credType)
        {
            var req = new DevicesEventRequest(IO.Swagger.Model.DevicesEventRequest.EventTypeEnum.Tamper);
            try
            {
                new DeviceApi(GetApiConfig(credType)).DevicesEventPost(req);
            }
            catch (ApiException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps each CredType to its shared Configuration. NONE and any value outside the three
        /// listed both get the unauthenticated one.
        /// </summary>
        private static Configuration GetApiConfig(CredType credType)
        {
            switch (credType)
            {
                case CredType.NONE:
                    return ApiConfigStore.GetUnauthenticated();
                case CredType.USER:
                    return ApiConfigStore.GetUserAuthenticated();
                case CredType.DEVICE:
                    return ApiConfigStore.GetDeviceAuthenticated();
                default:
                    return ApiConfigStore.GetUnauthenticated();
            }
        }

        public async Task SetPerftestSettings(
            string accountId,
            int? downloadSpeed,
            int? uploadSpeed,
            AccountsPerftestSettingsInterval? interval,
            int? delayLoadUp, int? delayLoadDown,
            CredType credType)
        {
            var req = new AccountApi(GetApiConfig(credType));
            AccountsPerftestSettings perfTestSettings;
            // A null interval sends the expectations only, with scheduling set to null. Otherwise
            // all three schedules share the interval. The upload entry carries delayLoadUp, and
            // the download entry, built with the same Upload type, carries delayLoadDown, each
            // with 0 in the other slot.
            if (interval != null)
            {
                // Set the scheduling
                AccountsPerftestSettingsScheduling scheduling = new AccountsPerftestSettingsScheduling(
                    new AccountsPerftestSettingsSchedulingUpload(interval, null, 15, delayLoadUp, 0),
                    new AccountsPerftestSettingsSchedulingUpload(interval, null, 15, 0, delayLoadDown),
                    new AccountsPerftestSettingsSchedulingLatency(interval, null, 0, 0)
                );

                // The expectations take uploadSpeed before downloadSpeed, the reverse of this
                // method's parameter order.
                perfTestSettings = new AccountsPerftestSettings(
                    new AccountsPerftestSettingsExpectations(uploadSpeed, downloadSpeed),
                    scheduling
                );
            }
            else
            {
                perfTestSettings = new AccountsPerftestSettings(
                    new AccountsPerftestSettingsExpectations(uploadSpeed, downloadSpeed),
                    null
                );
            }
            try {
                await req.AccountsAccountIdPerftestsSettingsPostAsync(accountId, perfTestSettings);
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        public async Task<AccountsPerftestSettings> GetPerftestSettingsAsync(string accountId, CredType credType)
        {
            try
            {
                return await new AccountApi(GetApiConfig(credType)).AccountsAccountIdPerftestsSettingsGetAsync(accountId);
            } 
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Requests latency, upload and download tests in that order. Each failure is held so the
        /// later requests still go out; the last one is then thrown, so callers learn of it.
        /// </summary>
        public async Task RequestSpeedTestAsync(string accountId, CredType credType)
        {
            // One AccountApi instance is reused for all three posts.
            var req = new AccountApi(GetApiConfig(credType));
            Exception failure = null;

            try {
                await req.AccountsAccountIdPerftestsPostAsync(accountId, new AccountPerftestRequest(PerftestType.LATENCY, 15));
            }
            catch (Exception e) { failure = e; }
            try {
                await req.AccountsAccountIdPerftestsPostAsync(accountId, new AccountPerftestRequest(PerftestType.UPLOAD, 15));
            }
            catch (Exception e) { failure = e; }
            try {
                await req.AccountsAccountIdPerftestsPostAsync(accountId, new AccountPerftestRequest(PerftestType.DOWNLOAD, null));
            }
            catch (Exception e) { failure = e; }
            // When several tests fail, only the last failure is kept. For example, if latency and
            // download both fail, the download error is thrown.
            if (failure != null)
            {
                throw failure;
            }
        }

        public async Task<InlineResponse2001> ListBandwidthAsync(
            string accountId, string channel, double? beforeTime, double? afterTime, 
            object deviceId, object groupId, object startKey, CredType credType)
        {
            var req = new AccountApi(GetApiConfig(credType));

            InlineResponse2001 response;
            try
            {
                // Each time is turned to text and parsed as an int, so it must be a whole number
                // within int range. 1700000000.0 prints as "1700000000" and passes, while 1.5 or a
                // null value makes int.Parse throw, and that exception is rethrown.
                int beforeTimeInt = int.Parse(beforeTime.ToString());
                int afterTimeInt = int.Parse(afterTime.ToString());
                // deviceId, groupId and startKey are cast to string, so a non-null value of
                // another type throws InvalidCastException.
                response = await req.AccountsAccountIdBandwidthChannelGetAsync(
                    accountId, channel, beforeTimeInt, afterTimeInt, (string)deviceId, (string)groupId, (string)startKey, null);
            } catch(Exception e)
            {
                throw e;
            }
            return response;
        }

        public async Task<BrivoNex.Models.Manage.RouterSettings> GetRouterSettingsAsync()
        {
            // Reads router settings over raw HTTP from the override base URL plus "/settings". The
            // request is authorised by the session's "UserAPIKey", not by an ApiConfigStore
            // Configuration.
            return await _HttpGet<BrivoNex.Models.Manage.RouterSettings>(LocalSettings.OverrideAPIBaseURL + "/settings");
        }

        private async Task<T> _HttpGet<T>(string path)
        {
            string APIKeyBase64 = "";
            try
            {
                // A failure to read "UserAPIKey" is logged and rethrown before any request is
                // built.
                APIKeyBase64 = _session.GetValueByKey("UserAPIKey");
            } catch(Exception e)
            {
                Console.WriteLine("User Not Authorized");
                throw e;
            }

            try
            {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    // Request response settings from the config API server
                    RequestUri = new Uri(path)
                };
                // The header name comes from the enum's ToString, "Authorization", and its value
                // is "Basic " followed by Tools.Base64Encode of the stored key.
                request.Headers.Add(HttpRequestHeader.Authorization.ToString(), "Basic " + Tools.Base64Encode(APIKeyBase64));
                request.Headers.Add(HttpRequestHeader.Accept.ToString(), "application/json");

                HttpResponseMessage response;
                try {
                    response = await client.SendAsync(request);
                }
                catch(Exception e)
                {
                    Console.WriteLine("GET failed.");
                    throw e;
                }
                // A non-success status throws HttpRequestException here, and the outer catch logs
                // and rethrows it.
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();

                try
                {
                    Console.WriteLine(json);
                    // A parse error is rethrown as a plain Exception whose message starts with
                    // "Error deserializing object: ", so the HttpRequestException catch below does
                    // not log it.
                    return JsonConvert.DeserializeObject<T>(json);
                }
                catch (Exception e)
                {
                    throw new Exception("Error deserializing object: " + e.Message);
                }
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine("\nException Caught in GET!");
                Console.WriteLine("Message :{0} ", e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Mirrors _HttpGet for POST, with the same key lookup and headers. No response body is
        /// read; success is judged only by the status code.
        /// </summary>
        private async Task _HttpPost(string path, StringContent content)
        {
            string APIKeyBase64 = "";
            try
            {
                APIKeyBase64 = _session.GetValueByKey("UserAPIKey");
            }
            catch (Exception e)
            {
                Console.WriteLine("User Not Authorized");
                throw e;
            }

            try
            {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(path),
                    Content = content
                };
                request.Headers.Add(HttpRequestHeader.Authorization.ToString(), "Basic " + Tools.Base64Encode(APIKeyBase64));
                request.Headers.Add(HttpRequestHeader.Accept.ToString(), "application/json");

                HttpResponseMessage response;
                try {
                    response = await client.SendAsync(request);
                }
                catch(Exception e)
                {
                    Console.WriteLine("GET failed.");
                    throw e;
                }
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine("\nException Caught in POST!");
                Console.WriteLine("Message :{0} ", e.Message);
                throw e;
            }
        }

        public async Task UpdateRouterSetting(string groupName, string name, object value)
        {
            // Builds a one-element JSON array by hand. value goes through JsonConvert, so a string
            // arrives quoted and a number or bool bare: groupName "g", name "n" and value 5 give
            // [{"groupName":"g", "name":"n", "value":5}]. groupName and name are placed between
            // quotes as given.
            string body = "[{\"groupName\":\"" + groupName + "\", \"name\":\"" + name + "\", \"value\":" + JsonConvert.SerializeObject(value) + "}]";
            string path = LocalSettings.OverrideAPIBaseURL + "/settings";

            await _HttpPost(path, new StringContent(body, Encoding.UTF8, "application/json"));
        }

        public Task<Collection<CategoriesListResponse>> GetAvailableCategories(CredType credType = CredType.USER)
        {
            // Returns the client's task without awaiting it, and uses USER credentials unless
            // another CredType is passed.
            return new CategoryApi(GetApiConfig(credType)).CategoriesGetAsync();
        }

        public async Task<InlineResponse2002> GetOrgSSOAsync(string accountId, string orgId, string action, CredType credType)
        {
            // orgId goes first to the client call, followed by accountId and action, which differs
            // from this method's parameter order.
            return await new OrganizationApi(GetApiConfig(credType)).OrganizationsOrganizationIdSsoredirectGetAsync(orgId, accountId, action);
        }

        public async Task<OrganizationResponse> GetOrganizationAsync(string orgId, CredType credType)
        {
            return await new OrganizationApi(GetApiConfig(credType)).OrganizationsOrganizationIdGetAsync(orgId);
        }
    }

    /// <summary>
    /// Holds the three Configuration objects behind CredType. Each is created on first request and
    /// then kept for the life of the process, so keys set on it persist across DataFactory
    /// instances.
    /// </summary>
    class ApiConfigStore
    {
        static Configuration unauthenticated = null;
        static Configuration userAuth = null;
        static Configuration deviceAuth = null;
        /// <summary>
        /// Name of the ApiKey dictionary entry under which SetUserAPICredentials and
        /// SetDeviceAPICredentials store their keys.
        /// </summary>
        public static string apiKeyProp = "X-API-KEY";

        public static Configuration GetUnauthenticated()
        {
            if (unauthenticated == null)
            {
                unauthenticated = ModifySettings(new Configuration());
            }
            return unauthenticated;
        }

        public static Configuration GetUserAuthenticated()
        {
            if (userAuth == null)
            {
                userAuth = ModifySettings(new Configuration());
            }
            return userAuth;
        }

        public static Configuration GetDeviceAuthenticated()
        {
            if (deviceAuth == null)
            {
                deviceAuth = ModifySettings(new Configuration());
            }
            return deviceAuth;
        }

        /// <summary>
        /// Runs only when a Configuration is first created, so a later change to OverrideAPIBaseURL
        /// does not reach existing configs. A null or empty override leaves the client's default
        /// BasePath; the User-Agent header is always added.
        /// </summary>
        public static Configuration ModifySettings(Configuration conf)
        {
            // Initialize configuration parameters
            var overrideURL = LocalSettings.OverrideAPIBaseURL;
            if (!string.IsNullOrEmpty(overrideURL))
            {
                conf.BasePath = overrideURL;
            }

            conf.AddDefaultHeader("User-Agent", "RLAPP");
            return conf;
        }
    }
}
