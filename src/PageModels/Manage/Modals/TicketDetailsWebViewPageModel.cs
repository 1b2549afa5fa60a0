/*
 * Carries one ticket message to a web view page. Init casts the navigation data to
 * TicketingMessageDetails and exposes it as Message, which raises change notifications. The data
 * factory, session and dialog services from the constructor are kept in private properties that
 * also raise change notifications.
 */
using Acr.UserDialogs;
using FormsToolkit;
using FreshMvvm;
using BrivoNex.CustomClasses;
using BrivoNex.Services;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class TicketDetailsWebViewPageModel : FreshBasePageModel
    {
        #region PROPERTIES
        private TicketingMessageDetails message;
        /// <summary>
        /// The setter skips an equal value, so assigning the same message again does not notify the
        /// view.
        /// </summary>
        public TicketingMessageDetails Message
        {
            get { return message; }
            set
            {
                if (Equals(message, value))
                    return;

                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        private IDataFactory dataFactory;
        /// <summary>
        /// The service holders follow the same pattern: writing the instance already held returns
        /// early without raising a change.
        /// </summary>
        private IDataFactory _dataFactory
        {
            get { return dataFactory; }
            set
            {
                if (Equals(dataFactory, value))
                    return;

                dataFactory = value;
                RaisePropertyChanged(nameof(_dataFactory));
            }
        }

        private ISessionService session;
        private ISessionService _session
        {
            get { return session; }
            set
            {
                if (Equals(session, value))
                    return;

                session = value;
                RaisePropertyChanged(nameof(_session));
            }
        }

        private IUserDialogs userDialogs;
        private IUserDialogs _userDialogs
        {
            get { return userDialogs; }
            set
            {
                if (Equals(userDialogs, value))
                    return;

                userDialogs = value;
                RaisePropertyChanged(nameof(_userDialogs));
            }
        }
        #endregion

        #region CONSTRUCTOR
        public TicketDetailsWebViewPageModel(IDataFactory dataFactory, ISessionService session, IUserDialogs userDialogs)
        {
            _dataFactory = dataFactory;
            _session = session;
            _userDialogs = userDialogs;
        }
        #endregion

        #region NAVIGATION
        public override void Init(object initData)
        {
            base.Init(initData);
            // A direct cast, so navigation data of any other type throws InvalidCastException. A
            // null value leaves Message null and raises no change, because null equals the initial
            // value.
            Message = (TicketingMessageDetails)initData;
        }
        #endregion
    }
}
