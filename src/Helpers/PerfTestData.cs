/*
 * Fetches an account's performance test settings through the session cache, and falls back to
 * built-in defaults when the lookup fails. The defaults hold expectations of 125000 and 125000 and
 * a weekly schedule for upload, download and latency tests.
 */
using System;
using FreshMvvm;
using System.Threading.Tasks;

using Newtonsoft.Json;
using BrivoNex.Services;
using IO.Swagger.Model;

namespace BrivoNex.Helpers
{
    public static class PerfTestData
    {
        public static async Task<AccountsPerftestSettings> GetPerfTestSettings(string accountId)
        {
            ISessionService sessionService = FreshIOC.Container.Resolve<ISessionService>();
            IDataFactory dataFactory = FreshIOC.Container.Resolve<IDataFactory>();
            AccountsPerftestSettings PerftestSettings = new AccountsPerftestSettings(
                                                            expectations: new AccountsPerftestSettingsExpectations(125000, 125000),
                                                            scheduling: new AccountsPerftestSettingsScheduling(
                                                                upload: new AccountsPerftestSettingsSchedulingUpload(AccountsPerftestSettingsInterval.WEEK),
                                                                download: new AccountsPerftestSettingsSchedulingUpload(AccountsPerftestSettingsInterval.WEEK),
                                                                latency: new AccountsPerftestSettingsSchedulingLatency(AccountsPerftestSettingsInterval.WEEK)));
            try
            {
                // The data factory call is made while the argument is evaluated, before
                // GetCachedAsync runs. An exception thrown by either call, synchronously or when
                // awaited, is swallowed, and the defaults built above are returned.
                PerftestSettings = await sessionService.GetCachedAsync("PerftestSettings", dataFactory.GetPerftestSettingsAsync(accountId, CredType.USER));
            }
            catch (Exception)
            {
            }

            return PerftestSettings;
        }
    }
}
