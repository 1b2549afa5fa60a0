/*
 * Answers whether the signed-in account has a named entitlement switched on.
 * EvaluateEntitlementAsync resolves the session, data factory and auth helper from the FreshIOC
 * container on every call. It loads the user and then that user's account through the session
 * cache, and scans the account's entitlements. Every Allow method wraps it with a fixed name, and
 * only AllowProtectAsync adds a check of its own first.
 */
using System.Threading.Tasks;
using FreshMvvm;
using IO.Swagger.Model;
using BrivoNex.Services;

namespace BrivoNex.Helpers
{
    /// <summary>
    /// A helper service for evaluating entitlements, attempting to use caching to increase speed of response and
    /// reduce the load on the server.
    /// </summary>
    public static class Entitlements
    {
        public static async Task<bool> EvaluateEntitlementAsync(string entitlement)
        {
            var _session = FreshIOC.Container.Resolve<ISessionService>();
            var _dataFactory = FreshIOC.Container.Resolve<IDataFactory>();
            var _authHelper = FreshIOC.Container.Resolve<IAuthHelper>();
            CommonUserReturn currentUser;
            AccountsListResponse account;

            try
            {
                // The account lookup needs the AccountId of the user fetched here, so the two
                // calls run in order under one catch.
                currentUser = await _session.GetCachedAsync("User", _dataFactory.GetAuthenticatedUser(CredType.USER));
                account = await _session.GetCachedAsync("Account", _dataFactory.GetAccountAsync(currentUser.AccountId, CredType.USER));
            } catch (System.Exception e)
            {
                // Any failure yields false. Only an error whose message mentions insufficient
                // permissions also logs out, passing false so Manage is not force reset.
                if (e.Message.Contains("Insufficient permissions"))
                {
                    _authHelper.Logout(false);
                }

                return false;
            }
            
            var list = account.Entitlements;

            for (int i = 0; i < list.Count; i++)
            {
                // Only the first entry with the given name decides. A null or zero Value ends the
                // scan as false, so a Value of 24 returns true and 0 returns false even if a later
                // entry with the same name is set.
                if (list[i].Name.Equals(entitlement))
                {
                    if (!list[i].Value.HasValue)
                        break;

                    if(list[i].Value == 0)
                    {
                        break;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static async Task<bool> AllowBandwidthDetailedAsync()
        {
            return await EvaluateEntitlementAsync("BANDWIDTH_DETAIL_HOURS");
        }

        public static async Task<bool> AllowBandwidthSummaryAsync()
        {
            return await EvaluateEntitlementAsync("BANDWIDTH_SUMMARY_HOURS");
        }

        public static async Task<bool> AllowDoNotTrackAsync()
        {
            return await EvaluateEntitlementAsync("ALLOW_DO_NOT_TRACK");
        }

        public static async Task<bool> AllowHistoryFiltersAsync()
        {
            return await EvaluateEntitlementAsync("ALLOW_HISTORY_FILTERS");
        }

        public static async Task<bool> AllowProtectAsync()
        {            
            // Without a user API key the device runs on device credentials alone, so Protect is
            // allowed with no account lookup.
            if (string.IsNullOrEmpty(FreshIOC.Container.Resolve<ISessionService>().GetValueByKey("UserAPIKey")))
                return true;

            return await EvaluateEntitlementAsync("ALLOW_EVERYWHERE_APP");
        }

        public static async Task<bool> AllowManualSpeedTest()
        {
            return await EvaluateEntitlementAsync("ALLOW_MANUAL_PERFTEST");
        }

        public static async Task<bool> AllowScheduledSpeedTest()
        {
            return await EvaluateEntitlementAsync("ALLOW_PERFTEST_SCHEDULE");
        }

        public static async Task<bool> AllowSpeedTestChart()
        {
            return await EvaluateEntitlementAsync("PERFTEST_HISTORY_DAYS");
        }

    }
}
