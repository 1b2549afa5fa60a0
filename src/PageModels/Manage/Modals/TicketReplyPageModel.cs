/*
 * Lets the user reply to a support ticket. Init takes the ticket passed in by navigation, then
 * loads the current user through the session cache and then that user's account, stopping at the
 * first failure with an alert. SubmitNewMessageCommand sends the text against that account and
 * ticket, and pops the page after a successful send. Loaded drops to false while a reply is in
 * flight and is restored only when sending fails.
 */
using System;
using Acr.UserDialogs;
using FormsToolkit;
using FreshMvvm;
using IO.Swagger.Client;
using IO.Swagger.Model;
using BrivoNex.CustomClasses;
using BrivoNex.Services;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class TicketReplyPageModel : FreshBasePageModel
    {
        #region PROPERTIES
        private IDataFactory _dataFactory;
        private ISessionService _session;
        private IUserDialogs _userDialogs;

        private AccountsListResponse _accountInfo;
        private CommonUserReturn _userInfo;

        private TicketOverview _ticket;

        /// <summary>
        /// Reads false from the start of a submit until it fails, or for good once a submit
        /// succeeds and the page is popped.
        /// </summary>
        private bool loaded;
        public bool Loaded
        {
            get { return loaded; }
            set
            {
                if (loaded == value)
                    return;

                loaded = value;
                RaisePropertyChanged(nameof(Loaded));
            }
        }

        private string newMessageText;
        public string NewMessageText
        {
            get { return newMessageText; }
            set
            {
                if (String.Equals(newMessageText, value))
                    return;

                newMessageText = value;
                RaisePropertyChanged(nameof(NewMessageText));
            }
        }
        #endregion

        #region CONSTRUCTOR
        public TicketReplyPageModel(IDataFactory dataFactory, ISessionService session, IUserDialogs userDialogs)
        {
            _dataFactory = dataFactory;
            _session = session;
            _userDialogs = userDialogs;

            Loaded = true;
        }
        #endregion

        #region NAVIGATION
        public async override void Init(object initData)
        {
            base.Init(initData);

            Loaded = true;

            // A direct cast: the navigation data must be a TicketOverview, and any other type
            // throws InvalidCastException.
            _ticket = (TicketOverview)initData;

            try
            {
                _userInfo = await _session.GetCachedAsync<CommonUserReturn>("User", _dataFactory.GetAuthenticatedUser(CredType.USER));
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error: User Load Failed. If you continue to see this message, you may need to logout and try again in a few seconds.", "Error 3986", "OK");
                return;
            }

            try
            {
                // Runs only after the user load has succeeded, because it needs
                // _userInfo.AccountId. The early return above leaves both _userInfo and
                // _accountInfo unset.
                _accountInfo = await _session.GetAccountAsync(_userInfo.AccountId);
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Failed to get information about your account.", "Error 4985", "OK");
                return;
            }
        }
        #endregion

        /// <summary>
        /// Empty or null text is ignored. The reply needs _accountInfo and _ticket from Init, so a
        /// failed load leaves this command unable to send; that, or a failed request, shows an alert
        /// and keeps the text.
        /// </summary>
        public Command SubmitNewMessageCommand => new Command(async (object o) =>
        {
            if (string.IsNullOrEmpty(NewMessageText)) { return; }

            // Set to false before the request. On success it is never set back, because the page
            // is popped right afterwards.
            Loaded = false;

            try
            {
                await _dataFactory.ReplyToTicketAsync(_accountInfo.Id, _ticket.Id, NewMessageText, CredType.USER);
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Failed to send your reply.", "Error", "OK");
                Loaded = true;
                return;
            }
            NewMessageText = "";

            await CoreMethods.PopPageModel(null, false, true);
        });
    }
}
