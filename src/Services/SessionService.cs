/*
 * Acts as the app's session store: key/value settings go through a short-lived JustSettings per
 * call, while fetched data goes into the MonkeyCache Barrel with an expiry. Cached reads return a
 * fresh entry when one exists, otherwise await the supplied data source, cache its result and, on
 * failure, fall back to any stored copy. The user API key is kept with an expiry stored as Unix
 * seconds.
 */
using System;
using System.Threading.Tasks;
using BrivoNex.Helpers;
using MonkeyCache.FileStore;
using FreshMvvm;
using IO.Swagger.Model;

namespace BrivoNex.Services
{
    public class SessionService : ISessionService, IJustSettings
    {
        public void ClearAll()
        {
            using (var db = new JustSettings())
            {
                db.ClearAll();
            }
        }

        public void RemoveUserAPICredentials()
        {
            using (var db = new JustSettings())
            {
                // Key and expiration are removed together so no expiration outlives its key.
                db.Remove("UserAPIKey");
                db.Remove("UserAPIKeyExpiration");
            }
        }

        public void RemoveOtherCredentials(bool forceResetManage)
        {
            using (var db = new JustSettings())
            {
                db.Remove("UserChosenAppMode");
                db.Remove("DeviceAPIKey");
                db.Remove("UserManagementPIN");

                // bool.Parse throws unless the setting reads "true" or "false", ignoring case and
                // surrounding spaces.
                if (bool.Parse(LocalSettings.ResetLegacyStorageFlagUponLogout))
                {
                    // Make sure legacy data will not be re-loaded upon login later
                    db.Remove("LegacySettingsAlreadyLoaded");
                }
            }
        }

        public void SetUserAPIKey(string apiKey, long? apiKeyExpiration)
        {
            // These are special cases
            if (apiKeyExpiration == 0)
            {
                // A zero expiration is treated like none, so it gets the five-year default below
                // instead of expiring at once.
                apiKeyExpiration = null;
            }

            SetStringValueByKey("UserAPIKey", apiKey);

            if (!apiKeyExpiration.HasValue)
            {
                // Default to 5 years
                apiKeyExpiration = 5 * 365 * 24 * 60 * 60; // num days in year * num hours * num minutes * num seconds
            }
            // Expiry is now plus the given seconds, measured from the Unix epoch; with no expiry
            // given, 157,680,000 seconds are added, and the int cast below drops fractions.
            TimeSpan epochVal = (DateTime.UtcNow.AddSeconds(apiKeyExpiration.Value) - new DateTime(1970, 1, 1));

            SetStringValueByKey("UserAPIKeyExpiration", ((int)epochVal.TotalSeconds).ToString());
            SaveSession();
        }

        public void SetCache<T>(string key, T data, int? secondsTilExpiration = null)
        {
            if (secondsTilExpiration != null)
            {
                Barrel.Current.Add(key: key, data: data, expireIn: TimeSpan.FromSeconds(secondsTilExpiration.Value));
            }
            else
            {
                Barrel.Current.Add(key: key, data: data, expireIn: TimeSpan.FromSeconds(LocalSettings.DefaultCacheTimeSeconds));
            }
            SaveSession();
        }

        public async Task<T> GetCachedAsync<T>(string key, Task<T> getDataAsync, int? secondsTilExpiration = null, bool? forceTryForNewData = null)
        {
            // A fresh entry is returned without awaiting getDataAsync; because it is a Task the
            // caller already created, its work has started either way and its result is ignored
            // here. forceTryForNewData set to true goes straight to the fetch.
            if (!(forceTryForNewData ?? false) && Barrel.Current.Exists(key) && !Barrel.Current.IsExpired(key))
            {
                return Barrel.Current.Get<T>(key);
            }

            try
            {
                // Force app to resolve a new instance from its dependency injection container
                var dataFactory = FreshMvvm.FreshIOC.Container.Resolve<IDataFactory>();

                var response = await getDataAsync;
                this.SetCache(key, response, secondsTilExpiration);
                return response;
            }
            catch (Exception e)
            {
                // The fallback ignores expiry, so a stale copy is returned when the fetch fails;
                // only with no entry at all does the exception reach the caller.
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<T>(key);
                }
                // Cache cannot be filled and we cannot Call the Apis
                throw e;
            }
        }

        /// <summary>
        /// Unlike GetCachedAsync, this has no stale fallback, so a failed call propagates even when
        /// an expired copy exists. A cached account answers only for its own ID.
        /// </summary>
        public async Task<AccountsListResponse> GetAccountAsync(string accountID)
        {
            // Missing and expired entries both count as no cache; the single "Account" slot holds
            // one account, so fetching another ID replaces it.
            var cached = Barrel.Current.Exists("Account") && !Barrel.Current.IsExpired("Account")
                ? Barrel.Current.Get<AccountsListResponse>("Account") : null;
            if (cached != null && cached.Id == accountID)
            {
                return cached;
            }

            // Force app to resolve a new instance from its dependency injection container
            var dataFactory = FreshIOC.Container.Resolve<IDataFactory>();
            
            AccountsListResponse response = await dataFactory.GetAccountAsync(accountID, CredType.USER);
            this.SetCache("Account", response, null);
            return response;
        }

        public void RemoveFromCache(string key)
        {
            // Removes only this key; EmptyAll below drops every cached entry, and neither touches
            // the settings in JustSettings.
            Barrel.Current.Empty(key);
        }

        public void ClearCache()
        {
            Barrel.Current.EmptyAll();
        }

        public string GetValueByKey(string key)
        {
            // Each call opens and disposes its own JustSettings, which reopens the preferences
            // file; only the first instance in a process runs the legacy migration.
            using (var db = new JustSettings())
            {
                return db.GetValueByKey(key);
            }
        }

        public void Remove(string key)
        {
            using (var db = new JustSettings())
            {
                db.Remove(key);
            }
        }

        public void SaveSession()
        {
            using (var db = new JustSettings())
            {
                db.SaveSession();
            }
        }

        public void SetStringValueByKey(string key, string value)
        {
            using (var db = new JustSettings())
            {
                db.SetStringValueByKey(key, value);
            }
        }
    }
}
