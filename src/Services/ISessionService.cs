/*
 * Extends the key-value settings contract with credential handling and a generic keyed cache. The
 * credential handling sets a user API key with an optional expiry and removes user or other
 * credentials. The cache can be filled, read through a data task, pruned or cleared.
 */
using System.Threading.Tasks;
using IO.Swagger.Model;

namespace BrivoNex.Services
{
    public interface ISessionService : IJustSettings
    {
        void RemoveUserAPICredentials();

        void SetUserAPIKey(string apiKey, long? apiKeyExpiration);

        void RemoveOtherCredentials(bool forceResetManage);

        void SetCache<T>(string key, T data, int? secondsTilExpiration = null);

        Task<T> GetCachedAsync<T>(string key, Task<T> getDataAsync, int? secondsTilExpiration = null, bool? forceTryForNewData = null);

        Task<AccountsListResponse> GetAccountAsync(string accountID);

        void ClearCache();

        void RemoveFromCache(string key);
    }
}
