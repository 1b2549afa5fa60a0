/*
 * Shows one ticket and its message thread. Init takes the TicketOverview passed in navigation and
 * keeps its Id. Each appearance or refresh resets the paging flag and runs _InitPage, which loads
 * the user, then the account, then every message page through _GetAllMessages, sorted oldest
 * first. LoadMoreMessagesCommand instead adds a single page through _LoadNextPageOfMessages. Both
 * loaders share the cursor _lastEvaluatedMessage and the flag HasMoreMessages, and both set
 * Details to the latest response.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using IO.Swagger.Model;
using Newtonsoft.Json;
using BrivoNex.CustomClasses;
using BrivoNex.Helpers;
using BrivoNex.PageModels.Manage.Modals;
using BrivoNex.Services;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Manage
{
	public class TicketDetailsPageModel : FreshBasePageModel
	{
        #region Get/Set
		/// <summary>
		/// Holds the last ticket-details response from either loader; each page request overwrites
		/// it.
		/// </summary>
		TicketDetailPage _details;
		public TicketDetailPage Details
		{
            get { return _details; }
			set
			{
				if (Equals(_details, value)) return;
				_details = value;
				RaisePropertyChanged();
			}
		}

		ObservableCollection<TicketingMessageDetails> _messages;
        public ObservableCollection<TicketingMessageDetails> Messages
        {
            get { return _messages; }
            set
            {
                if (Equals(_messages, value)) return;
                _messages = value;
                // A new Messages collection also raises a change under the OnMessageSelected
                // command name, so bindings read that property again.
                RaisePropertyChanged("OnMessageSelected");
                RaisePropertyChanged();
            }
        }


        private bool _hasMoreMessages;

        public bool HasMoreMessages
        {
            get { return _hasMoreMessages; }

            set
            {
                if (_hasMoreMessages == value) return;
                _hasMoreMessages = value;
                // Each read of LoadMoreMessagesCommand builds a new Command whose can-execute
                // reads HasMoreMessages. Raising this name makes bound controls fetch a command
                // that reflects the new value.
                RaisePropertyChanged("LoadMoreMessagesCommand");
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

        string _newMessageText;

        public string NewMessageText
        {
            get { return _newMessageText; }
            set
            {
                if (String.Equals(_newMessageText, value, StringComparison.Ordinal)) return;
                _newMessageText = value;
                RaisePropertyChanged();
            }
        }
        #endregion
        #region Fields
        IDataFactory _dataFactory;
        ISessionService _session;
        IUserDialogs _userDialogs;
        CommonUserReturn _userInfo;
        AccountsListResponse _accountInfo;
        /// <summary>
        /// Paging cursor. Null asks for the first page; otherwise it holds the LastEvaluatedKey of
        /// the last page read. It returns to null once a response says no more pages follow.
        /// </summary>
        string _lastEvaluatedMessage;
        string _ticketId;
        /// <summary>
        /// Set once by Init and reused by every reload and by RequestReplyCommand.
        /// </summary>
        TicketOverview _overview;
        #endregion

        #region Constructor
        public TicketDetailsPageModel(IDataFactory dataFactory, ISessionService session, IUserDialogs userDialogs)
        {
            this._dataFactory = dataFactory;
            this._session = session;
            this._userDialogs = userDialogs;
            NewMessageText = "";
            Messages = new ObservableCollection<TicketingMessageDetails>();
            _lastEvaluatedMessage = null;
            _ticketId = "";
            ShowLoadingSpinner = true;
            HasMoreMessages = true;
            Loaded = false;
        }

		public override void Init(object initData)
		{
            base.Init(initData);
            // initData must be a TicketOverview: any other type throws InvalidCastException at the
            // cast, and null throws at the .Id read.
            _overview = (TicketOverview)initData;
		    _ticketId = _overview.Id;

        }



		async void _InitPage(TicketOverview overview)
		{
            ShowLoadingSpinner = true;
            Loaded = false;
			try
			{
				// GetAuthenticatedUser() is called while the arguments are built, and its result
				// is passed to GetCachedAsync with the key "User".
				this._userInfo =
					await _session.GetCachedAsync<CommonUserReturn>("User",
						_dataFactory.GetAuthenticatedUser());
			}
			catch (Exception e)
			{
				// Returns here, so ShowLoadingSpinner and Loaded keep the values set at the top of
				// the method; the account failure below does the same.
				await this.CoreMethods.DisplayAlert("Error: User Load Failed. If you continue to see this message, you may need to logout and try again in a few seconds.", "Error 3986", "OK");
                return;

			}
			try
			{
				this._accountInfo = await _session.GetAccountAsync(_userInfo.AccountId);
			}
			catch (Exception e)
			{
				await this.CoreMethods.DisplayAlert("Failed to get information about your account.", "Error 4985", "OK");
				return;
			}

		    // A fresh collection is filled starting from the first page, so a reload replaces the
		    // thread rather than appending to it. The call needs HasMoreMessages true, which
		    // ViewIsAppearing and RefreshMessagesCommand set first.
		    Messages = await _GetAllMessages(new ObservableCollection<TicketingMessageDetails>(), true);

		    ShowLoadingSpinner = false;
		    Loaded = true;
		}
        #endregion

        #region Other methods
        /// <summary>
        /// Loads a single further page and appends it to a copy of Messages. The copy is not
        /// re-sorted. Messages made here use the single-argument constructor, while _GetAllMessages
        /// passes true. A failed request is tried once more (retried is then true).
        /// </summary>
        async Task<ObservableCollection<TicketingMessageDetails>> _LoadNextPageOfMessages(bool retried = false)
        {
            // With no further pages, the current collection itself is returned, so
            // LoadMoreMessagesCommand assigns the same object and no change is raised.
            if (!HasMoreMessages) return Messages;
            LoadingMoreMessages = true;
            //Copy the full list
            var json = JsonConvert.SerializeObject(Messages);
            // The JSON round trip builds new message objects, so the bound Messages stays as it is
            // until the caller assigns the result.
            var copyAllMessages = JsonConvert.DeserializeObject<ObservableCollection<TicketingMessageDetails>>(json);

            int exceptionFlag = 0;
            Exception ex = null;
            try
            {
                var msgResp = await _dataFactory.GetTicketsDetailsAsync(_accountInfo.Id, _ticketId, _lastEvaluatedMessage, null);
                this.Details = msgResp;
                var ticketMsgs = msgResp.Messages;
                for (int i = 0; i < ticketMsgs.Data.Count; i++)
                {
                    copyAllMessages.Add(new TicketingMessageDetails(ticketMsgs.Data[i]));
                }

                if (ticketMsgs.HasMore.HasValue && ticketMsgs.HasMore.Value)
                {
                    _lastEvaluatedMessage = ticketMsgs.LastEvaluatedKey;
                    HasMoreMessages = true;
                }
                else
                {
                    _lastEvaluatedMessage = null;
                    HasMoreMessages = false;
                }
            }
            catch (Exception exception)
            {
                ex = exception;
                exceptionFlag = 1;
            }
            switch (exceptionFlag)
            {
                case 1:
                    {
                        // A NullReferenceException is not retried, and neither is a second
                        // failure; both fall through and return the copy with whatever was added
                        // before the throw.
                        if (!retried && !(ex is NullReferenceException))
                        {
                            // The retry's copy holds the messages before the failure and the
                            // retried page, so it is the one returned below.
                            copyAllMessages = await _LoadNextPageOfMessages(true);
                        }

                        break;
                    }
            }

            LoadingMoreMessages = false;
            return copyAllMessages;
        }

        /// <summary>
        /// Recurses once per page while HasMore is true, carrying the same collection along, so the
        /// caller gets every page. The collection passed in is modified in place. A failed page is
        /// tried once more (retried is then true).
        /// </summary>
        async Task<ObservableCollection<TicketingMessageDetails>> _GetAllMessages(
            ObservableCollection<TicketingMessageDetails> copyAllMessages, bool orderByTime, bool retried = false)
        {
            // Each recursion checks this again; if the last page was already read, nothing is
            // requested and the input comes back unsorted.
            if (!HasMoreMessages) return copyAllMessages;
            LoadingMoreMessages = true;
            int exceptionFlag = 0;
            Exception ex = null;
            try
            {
                var msgResp = await _dataFactory.GetTicketsDetailsAsync(_accountInfo.Id, _ticketId, _lastEvaluatedMessage, null);
                this.Details = msgResp;
                var ticketMsgs = msgResp.Messages;

                for (int i = 0; i < ticketMsgs.Data.Count; i++)
                {
                    copyAllMessages.Add(new TicketingMessageDetails(ticketMsgs.Data[i], true));
                }

                if (ticketMsgs.HasMore.HasValue && ticketMsgs.HasMore.Value)
                {
                    _lastEvaluatedMessage = ticketMsgs.LastEvaluatedKey;
                    HasMoreMessages = true;
                    // retried is not passed on, so each page gets its own retry, and the deepest
                    // call sorts. For three pages, page 1 recurses into page 2 and then page 3.
                    // Page 3 finds no more pages, sorts all the messages, and that sorted
                    // collection is passed back up unchanged.
                    return  await _GetAllMessages(copyAllMessages, orderByTime);
                }
                else
                {
                    _lastEvaluatedMessage = null;
                    HasMoreMessages = false;
                }
            }
            catch (Exception exception)
            {
                ex = exception;
                exceptionFlag = 1;
            }
            switch (exceptionFlag)
            {
                case 1:
                {
                    if (!retried && !(ex is NullReferenceException))
                    {
                        // The retry adds its page to the same copyAllMessages in place, so its
                        // return value is not needed; the sort below covers those messages too.
                        await _GetAllMessages(copyAllMessages, orderByTime, true);
                    }

                    break;
                }
            }

            LoadingMoreMessages = false;
            if (!orderByTime)
            {
                return copyAllMessages;
            }
            return _orderMessagesByTime(copyAllMessages);
        }

        private ObservableCollection<TicketingMessageDetails> _orderMessagesByTime(ObservableCollection<TicketingMessageDetails> msgs)
        {
            // ObservableCollection has no Sort method, so the messages pass through a List, and
            // the result is a new collection.
            List<TicketingMessageDetails> list = new List<TicketingMessageDetails>(msgs);
            list.Sort(CompareMessages);
            return new ObservableCollection<TicketingMessageDetails>(list);
        }

        /// <summary>
        /// Sorts ascending by CreatedAt, so a message from 09:00 sorts before one from 10:00. Equal
        /// times return 0, and List.Sort may then place either message first.
        /// </summary>
        int CompareMessages(TicketingMessageDetails x, TicketingMessageDetails y)
        {
            if (x.Details.CreatedAt < y.Details.CreatedAt)
            {
                return -1;
            }
            if (x.Details.CreatedAt > y.Details.CreatedAt)
            {
                return 1;
            }
            return 0;
        }

        #endregion

        #region Commands
        public Command LoadMoreMessagesCommand
        {
            get
            {
                return new Command(async o =>
                {
                    // Assigning the returned copy replaces the whole collection, so the list
                    // rebinds once, after the page arrives.
                    Messages = await _LoadNextPageOfMessages();
                }, (a) =>
                {
                    return HasMoreMessages;
                });
            }
        }
       
        public Command RequestReplyCommand
        {
            get
            {
                return new Command(o =>
                {
                    this.CoreMethods.PushPageModel<TicketReplyPageModel>(_overview);
                });
            }
        }

        public Command OnMessageSelected
        {
            get
            {
                return new Command((t) =>
                {
                    // Loaded and LoadingMoreMessages mark the view busy while the list is rebuilt.
                    Loaded = false;
                    LoadingMoreMessages = true;
                    // t must be a TicketingMessageDetails, or the cast throws.
                    TicketingMessageDetails message = (TicketingMessageDetails) t;
                    ObservableCollection<TicketingMessageDetails> tempMessages = new ObservableCollection<TicketingMessageDetails>();
                    // Every message is rebuilt with its IsSelected kept, except the one whose
                    // Details.Id matches the tapped message, which is flipped. Tapping an
                    // unselected message selects it and leaves any other selections as they were.
                    foreach (var eachMessage in Messages)
                    {
                        bool selected = eachMessage.IsSelected;
                        if (eachMessage.Details.Id == message.Details.Id)
                        {
                            selected = !eachMessage.IsSelected;
                        }
                   
                        tempMessages.Add(new TicketingMessageDetails(eachMessage.Details, selected));
                    }
                    Messages = tempMessages;
                    RaisePropertyChanged("Messages");
                    Loaded = true;
                    LoadingMoreMessages = false;

                });
            }
        }
        public Command OnMessageOpenSelected
        {
            get
            {
                return new Command((t) =>
                {
                    TicketingMessageDetails message = (TicketingMessageDetails) t;
                    // The tapped message object is passed to the web-view page as its init data.
                    this.CoreMethods.PushPageModel<TicketDetailsWebViewPageModel>(message);
                });
            }
        }

        public Command RefreshMessagesCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Resetting both paging values makes _InitPage start again from the first
                    // page. Without HasMoreMessages set to true, _GetAllMessages would return at
                    // once.
                    HasMoreMessages = true;
                    _lastEvaluatedMessage = null;
                    _InitPage(_overview);
                });
            }
        }

        private bool _loadingMoreMessages;

        public bool LoadingMoreMessages
        {
            get { return _loadingMoreMessages; }

            private set
            {
                if (_loadingMoreMessages == value) return;
                _loadingMoreMessages = value;
                RaisePropertyChanged();
            }
        }

        #endregion
		
		#region SETTINGS
		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
		    base.ViewIsAppearing(sender, e);
            // After a full load HasMoreMessages is false, so it is set to true here; otherwise the
            // reload would request nothing.
            HasMoreMessages = true;
            _InitPage(_overview);
        }

		protected override void ViewIsDisappearing(object sender, EventArgs e)
		{
			base.ViewIsDisappearing(sender, e);
		}

		#endregion
    }
}
