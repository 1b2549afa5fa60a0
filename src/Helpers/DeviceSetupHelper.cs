using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using BrivoNex.Navigation;
using BrivoNex.PageModels.Ingress;
using BrivoNex.Services;
using Xamarin.Forms;

namespace BrivoNex.Helpers
{
    // Helper class for all things relating to device registration and turning on everywhere mode
    public class DeviceSetupHelper
    {
       
        /// <summary>
        /// Encapsulated function in responsible for registering the MAC address of the device with the user's account
        /// When all is complete, the login flow is complete and the user is routed to the manage dashboard
        /// </summary>
        public static async Task RegisterMAC(IPageModelCoreMethods cm, ISessionService _session, IAuthHelper _authHelper, IDataFactory _dataFactory, bool reRoute)
        {
            // On iOS the MAC comes from the session; on other platforms it comes from the platform
            // service, and the stored value is ignored.
            var MAC = _session.GetValueByKey("DeviceMAC");

            if (Device.RuntimePlatform == Device.iOS)
            {
                if (!string.IsNullOrEmpty(MAC))
                    await FinishRegistration(DeviceSetupHelper.FormatMAC(MAC), _session, _authHelper, _dataFactory, cm, reRoute, false );
                else 
                    await cm.PushPageModel<iOSDeviceSetupWizardPageModel>(true, modal: true, animate: true);
            }
            else
            {
                try
                {
                    // A failing lookup and a MAC rejected by FormatMAC both land in the catch and
                    // push the setup page.
                    MAC = DependencyService.Get<IDeviceSetup>().GetMac();
                    await FinishRegistration(DeviceSetupHelper.FormatMAC(MAC), _session, _authHelper, _dataFactory, cm, reRoute, false);
                }
                catch (Exception)
                {
                    // Error obtaining the MAC address so push to device setup page for more instructions
                    await cm.PushPageModel<DeviceSetupPageModel>(true, modal: true, animate: true);
                }
            }
        }


        /// <summary>
        /// Finish the registration process for a given MAC on a given device, follow the normal device setup and if successful the login process is complete
        /// In the coming future the user may need to take other actions upon the route of protect mode
        /// </summary>
        /// <param name="MAC">THe MAC on the device to setup</param>
        /// <param name="_session">The session service to use</param>
        /// <param name="_authHelper">The auth helper service to use</param>
        /// <param name="_dataFactory">The data factory service to use</param>
        /// <param name="cm">The core methods of the view model</param>
        /// <param name="reRoute">Whether the following logic should route to the chosen view mode or not</param>
        public static async Task FinishRegistration(string MAC, ISessionService _session, IAuthHelper _authHelper, IDataFactory _dataFactory, IPageModelCoreMethods cm, bool reRoute, bool closeModal )
        {

            // Outer handler: any failure except the offline case below ends in either the upgrade
            // prompt or an alert followed by a forced logout.
            try
            {
                // This function can only be called if they're logged in, if there no user API key present imply
                // so using a local cached copy will lead to the user being unable to register this and will await 
                // an exception
                if (string.IsNullOrEmpty(_session.GetValueByKey("UserAPIKey")))
                    throw new Exception("You must be logged in to turn on Protect mode.");
                    
                // Now proceed with getting deviceAPIKey from the server and putting it in session
                // call our API to see if the device already has an API and ACCOUNT ASSOCIATED... if so we're done
                string deviceAPIKey;
                try
                {
                    // Called with user credentials, so it has to run before the user key is
                    // removed below.
                    deviceAPIKey = await _dataFactory.GetDeviceAPIKeyAsync(MAC, CredType.USER);
                } catch (Exception) //no matter what the exception is, it's likely offline, so tell them and return
                {
                    // Returns without logging out, unlike the other failures, so the user can
                    // simply retry.
                    UserDialogs.Instance.Alert("Check your internet connection and try again.", "Error registering device");
                    return;
                }

                _dataFactory.SetDeviceAPICredentials(deviceAPIKey);
                // Stored on both the data factory and the session, so later calls and the next
                // Route both see the device key.
                _session.SetStringValueByKey("DeviceAPIKey", deviceAPIKey);

                var selectedMode = _session.GetValueByKey("UserChosenAppMode");
                // Regardless we need to remove any user API credentials so we actually give the access token for the device
                if (!string.IsNullOrEmpty(selectedMode) && selectedMode.Equals("Protect"))
                    _session.RemoveUserAPICredentials();

                // Only start the tunnel if the user has permissions to Protect
                if (await Entitlements.AllowProtectAsync())
                {
                    // The status is recorded as on before the tunnel reports, then overwritten
                    // with the callback's result.
                    _session.SetStringValueByKey("VPNStatus", true.ToString());
                    try
                    {
                        // Start reports its outcome through the callback. The catch only sees a
                        // synchronous throw.
                        TunnelManager.Start((success) =>
                        {
                            _session.SetStringValueByKey("VPNStatus", success.ToString());
                        });
                    }
                    catch (Exception)
                    {
                        //only possible exception is life safety permissions, and they won't be able to say yes with blocked UI
                    }
                }
            
                // Close the modal window if there is one
                if (closeModal)
                    await cm.PopPageModel(modal: true, animate: false);
                
                // rerouting turns everything off and back on, start VPN before unless permissions are blocking, but then do it here
                // attempt to re-route the user to the correct application and do nothing if not just yet
                if (reRoute)
                    await _authHelper.Route(cm);

            }
            catch (Exception e)
            {
                // Forbidden errors are recognised by message text. They show the upgrade prompt
                // and keep the session; all other errors log out with forceResetManage true.
                if (e.Message.Contains("ForbiddenError"))
                { 

                    // this is the only known case when the above are unexpected or we have issues registering
                    await UserDialogs.Instance.AlertAsync("Please upgrade to Plus in order to use protect mode.", "Upgrade", "Cancel");
                    return;
                }
                await UserDialogs.Instance.AlertAsync("There was a problem with your setup. Please try again. If you continue to see this message please report this incident to customer support.", "Login Error", "Okay");
                _authHelper.Logout(true);
            }
        }


        /// <summary>
        /// Formats a MAC address to the proper server rendered type
        /// </summary>
        public static string FormatMAC(string MAC) {
            // Separators are stripped and case is kept, e.g. "00-1A-2B-3C-4D-5E" becomes
            // "001A2B3C4D5E", which must be exactly 12 hex digits.
            MAC = MAC.Replace(" ", string.Empty).Replace(":", string.Empty).Replace("-", string.Empty);

            // Error boundary for mal-formatted mac description
            if (!new Regex("^[a-fA-F0-9]{12}$").IsMatch(MAC))
                throw new Exception("Not a valid MAC address.");

            string newMac = "";

			// Otherwise lets proceed with formatting   
            for (int i = 0; i < MAC.Length; i++)
			{
                //ad the individual characters back
				string currentChar = MAC.Substring(i, 1);
                newMac += currentChar;

                // Add colons in appropriate and not at the end of the string
				if (i % 2 == 1 && i != MAC.Length - 1)
				{
                    // A colon goes after each odd index except the last, i.e. after indices 1, 3,
                    // 5, 7 and 9: five colons, 17 characters, e.g. "00:1A:2B:3C:4D:5E".
                    newMac += ":";
				}
			}

            return newMac;

        }


    }
}
