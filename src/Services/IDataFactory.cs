/*
 * Declares the app's API layer over the Swagger-generated client. It has two credential setters,
 * then async calls that authenticate and that read and change accounts, devices, groups, speed
 * tests, visits, bandwidth, router settings, categories, support tickets and organizations. Nearly
 * every call takes a trailing CredType that chooses the credential it sends, and it defaults to
 * USER unless noted.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;
using BrivoNex.Models.Manage;

namespace BrivoNex.Services
{
    public interface IDataFactory
    {
        /// <summary>
        /// DeviceHeartbeat and SendTamperNotification are the only calls whose CredType defaults to
        /// DEVICE.
        /// </summary>
        void SetDeviceAPICredentials(string apiKey);

        void SetUserAPICredentials(string userAPIKey);

        Task<CommonUserReturn> GetAuthenticatedUser(CredType credType = CredType.USER);

        Task<string> GetDeviceAPIKeyAsync(string MAC, CredType credType = CredType.USER);

        Task<DomainGetResponse> GetDomainDetailsAsync(string domainName, CredType credType = CredType.USER);

        /// <summary>
        /// This call and AuthenticateUserAsync are the only calls whose CredType defaults to NONE.
        /// </summary>
        Task<EmailAvailabilityReturn> CheckStatusOfUserEmailAsync(string email, CredType credType = CredType.NONE);

        Task<AuthenticateResponse> AuthenticateUserAsync(string email, string password, CredType credType = CredType.NONE);

        Task DeviceHeartbeat(int uptime, string version, CredType credType = CredType.DEVICE);

        Task<AccountsPerftestListResponse> ListAllSpeedTestsAsync(string id, CredType credType = CredType.USER);

        Task<AccountsListResponse> GetAccountAsync(string id, CredType credType = CredType.USER);

        Task<InlineResponse2005> GetRouterInfoAsync(string pc, CredType credType = CredType.USER);

        Task<Collection<CommonGroupResponse>> GetGroups(string id, CredType credType = CredType.USER);

        /// <summary>
        /// Every setting is nullable, and the interval uses the client's
        /// AccountsPerftestSettingsInterval enum.
        /// </summary>
        Task SetPerftestSettings(string accountId, int? downloadSpeed, int? uploadSpeed, AccountsPerftestSettingsInterval? interval, int? delayLoadUp, int? delayLoadDown, CredType credType = CredType.USER);

        Task<AccountsPerftestSettings> GetPerftestSettingsAsync(string accountId, CredType credType = CredType.USER);

        Task RequestSpeedTestAsync(string accountId, CredType credType = CredType.USER);

        Task<CommonGroupResponse> GetGroupAsync(string id, CredType credType = CredType.USER);

        Task UpdateDevice(string id, string groupId, string name, bool? enabled, bool? isVisible, bool? doNotTrack, CredType credType = CredType.USER);

        /// <summary>
        /// Takes the same arguments as UpdateDevice but returns the client's ApiResponse, so
        /// callers can inspect the response rather than only await completion.
        /// </summary>
        Task<ApiResponse<object>> UpdateDeviceAsync(string id, string groupId, string name, bool? enabled, bool? isVisible, bool? doNotTrack, CredType credType = CredType.USER);

        Task<VisitsListResponse> GetVisitsAsync(string categoryId, string deviceId, string domain, string groupId, string type, bool? noise, decimal? before, decimal? after, string direction, decimal? limit, string startKey, CredType credType = CredType.USER);

        /// <summary>
        /// Returns a collection of groups, as DeleteGroupAsync does, while CreateGroupAsync returns
        /// nothing.
        /// </summary>
        Task<Collection<CommonGroupResponse>> UpdateGroupAsync(string groupID, string name, CredType credType = CredType.USER);

        Task UpdateGroupAvatarAsync(string groupID, Stream stream, CredType credType = CredType.USER);

        Task CreateGroupAsync(string ID, string name, CredType credType = CredType.USER);

        /// <summary>
        /// The only synchronous call with a result: it returns a bool instead of a Task.
        /// </summary>
        bool SendTamperNotification(CredType credType = CredType.DEVICE);

        /// <summary>
        /// deviceId, groupId and lastEvaluatedKey are typed object, and the time bounds are
        /// nullable doubles, unlike the decimal bounds of GetVisitsAsync.
        /// </summary>
        Task<InlineResponse2001> ListBandwidthAsync(string accountId, string channel, double? beforeTime, double? afterTime, object deviceId, object groupId, object lastEvaluatedKey, CredType credType = CredType.USER);

        /// <summary>
        /// These two router-setting calls and the two credential setters are the only members
        /// without a CredType parameter.
        /// </summary>
        Task<RouterSettings> GetRouterSettingsAsync();

        Task UpdateRouterSetting(string groupName, string name, object value);

        Task<Collection<CategoriesListResponse>> GetAvailableCategories(CredType credType = CredType.USER);

        Task<Collection<CommonGroupResponse>> DeleteGroupAsync(string id, CredType credType = CredType.USER);

        Task UpdateAccountAsync(string id, AccountUpdateRequest req, CredType credType = CredType.USER);

        Task<InlineResponse200> ListAllTicketsAsync(string id, string startKey, int? limit, CredType credType = CredType.USER);

        Task<TicketDetailPage> GetTicketsDetailsAsync(string accountId, string ticketId, string startKey, int? limit, CredType credType = CredType.USER);

        Task<InlineResponse201> CreateNewTicketAsync(string accountId, string subject, string body, CredType credType = CredType.USER);

        Task<InlineResponse2011> ReplyToTicketAsync(string accountId, string ticketId, string body, CredType credType = CredType.USER);

        Task<InlineResponse2002> GetOrgSSOAsync(string accountId, string orgId, string action, CredType credType = CredType.USER);

        Task<OrganizationResponse> GetOrganizationAsync(string orgId, CredType credType = CredType.USER);
    }
}
