/*
 * Backs a form for opening a new support ticket. Each time the view appears, _InitPage loads the
 * user and then that user's account. SubmitNewTicketCommand sends the subject and body for that
 * account and, on success, pops the page. Loaded and ShowLoadingSpinner move as a pair: they are
 * set to the loading state before each request and restored after it, whether the request succeeds
 * or fails.
 */
using System;
using Acr.UserDialogs;
using FreshMvvm;
using IO.Swagger.Model;
using BrivoNex.Services;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Manage
{
	public class TicketCreationPageModel : FreshBasePageModel
	{
        #region Get/Set
        /// <summary>
        /// Injected through the constructor; _userInfo and _accountInfo are filled only by
        /// _InitPage, which runs on each appearance.
        /// </summary>
        IDataFactory _dataFactory;
        ISessionService _session;
        IUserDialogs _userDialogs;
        CommonUserReturn _userInfo;
        AccountsListResponse _accountInfo;

        bool _loaded;

        public bool Loaded
        {
            get { return _loaded; }
            private set
            {
                if (_loaded == value) return;
                _loaded = value;
                RaisePropertyChanged();
            }
        }

        bool _showLoadingSpinner;

        public bool ShowLoadingSpinner
        {
            get { return _showLoadingSpinner; }
            private set
            {
                if (_showLoadingSpinner == value) return;
                _showLoadingSpinner = value;
                RaisePropertyChanged();
            }
        }

        string _body;

        public string Body
        {
            get { return _body; }
            set
            {
                // Ordinal comparison means only an exact text change raises PropertyChanged; two
                // nulls also count as equal and raise nothing.
                if (String.Equals(_body, value, StringComparison.Ordinal)) return;
                _body = value;
                RaisePropertyChanged();
            }
        }

        string _subject;

        public string Subject
        {
            get { return _subject; }
            set
            {
                if (String.Equals(_subject, value, StringComparison.Ordinal)) return;
                _subject = value;
                RaisePropertyChanged();
            }
        }
        #endregion
        #region Constructor
        public TicketCreationPageModel(IDataFactory dataFactory, ISessionService session, IUserDialogs userDialogs)
        {
            this._dataFactory = dataFactory;
            this._session = session;
            this._userDialogs = userDialogs;
            // The page starts in the loading state, and _InitPage clears it once the view appears
            // and both loads finish.
            Loaded = false;
            ShowLoadingSpinner = true;
            Body = "";
            Subject = "";
        }

		public override void Init(object initData)
		{
            base.Init(initData);
        }

		/// <summary>
		/// Either failure shows an alert and clears the spinner. The account then stays unset, and
		/// a submit fails when it reads _accountInfo.Id and shows an alert.
		/// </summary>
		async void _InitPage()
		{
            ShowLoadingSpinner = true;
            Loaded = false;
            try
            {
                // GetAuthenticatedUser() is called while the arguments are built, before
                // GetCachedAsync runs, and its result is passed in with the key "User".
                this._userInfo =
                    await _session.GetCachedAsync<CommonUserReturn>("User",
                        _dataFactory.GetAuthenticatedUser());
            }
            catch (Exception e)
            {
                await this.CoreMethods.DisplayAlert("Error: User Load Failed. If you continue to see this message, you may need to logout and try again in a few seconds.", "Error 3986", "OK");
                ShowLoadingSpinner = false;
                Loaded = true;
                return;

            }
            try
            {
                // Runs only after the user load succeeds, because it needs _userInfo.AccountId;
                // the order of the two loads cannot be swapped.
                this._accountInfo = await _session.GetAccountAsync(_userInfo.AccountId);
            }
            catch (Exception e)
            {
                await this.CoreMethods.DisplayAlert("Failed to get information about your account.", "Error 4985", "OK");
                ShowLoadingSpinner = false;
                Loaded = true;
                return;
            }

		    ShowLoadingSpinner = false;
		    Loaded = true;
		}
        #endregion
        #region Commands
	    /// <summary>
	    /// A new Command is built on every read of the property; it holds no state of its own and
	    /// reads Subject, Body and _accountInfo when it runs.
	    /// </summary>
	    public Command SubmitNewTicketCommand
	    {
		    get
		    {
			    return new Command(async o =>
			    {
				    // A null or zero-length subject or body ends the command with no request, no
				    // alert and no change to the loading flags.
				    if (Body == null || Body.Length < 1) return;
				    if (Subject == null || Subject.Length < 1) return;
				    Loaded = false;
				    ShowLoadingSpinner = true;
				    // The fields are cleared and the page is popped only after the create call
				    // returns; a failure keeps them and shows an alert.
				    try
				    {
					    await _dataFactory.CreateNewTicketAsync(_accountInfo.Id, Subject, Body);
				    }
				    catch (Exception e)
				    {
					    await this.CoreMethods.DisplayAlert("Failed to create your ticket.", "Error", "OK");
					    ShowLoadingSpinner = false;
					    Loaded = true;
					    return;
				    }
				    // Clearing only after success leaves the fields empty if this page model is
				    // shown again; on failure the typed text stays for another try.
				    Subject = "";
				    Body = "";
				    await this.CoreMethods.PopPageModel(false, false);
			    });
		    }
	    }
        #endregion

		#region SETTINGS
		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
		    base.ViewIsAppearing(sender, e);
            // The user and account are reloaded on every appearance rather than once in Init;
            // _InitPage is async void, so appearance does not wait for it.
            _InitPage();
        }

		protected override void ViewIsDisappearing(object sender, EventArgs e)
		{
			base.ViewIsDisappearing(sender, e);
		}

		#endregion
    }
}
