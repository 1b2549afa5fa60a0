/*
 * Keeps the services injected into the notifications page. The constructor stores them through
 * private properties that raise a change notification when their value changes. Init only defers
 * to the base class. NotificationClicked supplies a Command for the view to bind to.
 */
using System;
using System.Net.Http;
using FormsToolkit;
using FreshMvvm;
using Acr.UserDialogs;
using BrivoNex.Helpers;
using BrivoNex.Services;
using Xamarin.Forms;
namespace BrivoNex.PageModels.Manage
{
    public class NotificationsPageModel : FreshBasePageModel
    {
        #region properties
        /// <summary>
        /// These are backing fields for the private properties below, and are only assigned through
        /// those properties.
        /// </summary>
        private IAuthHelper _authHelperInternal;
        private IDataFactory _dataFactoryInternal;
        private IUserDialogs _userDialogsInternal;
        private ISessionService _sessionInternal;

        private IAuthHelper _authHelper
        {
            get
            {
                return _authHelperInternal;
            }
            // object.Equals skips the notification when the same instance is assigned again;
            // otherwise the notification goes out under this private property's own name.
            set
            {
                if (object.Equals(_authHelperInternal, value))
                    return;
                _authHelperInternal = value;
                RaisePropertyChanged();
            }
        }
        private IDataFactory _dataFactory
        {
            get
            {
                return _dataFactoryInternal;
            }
            set
            {
                if (object.Equals(_dataFactoryInternal, value))
                    return;
                _dataFactoryInternal = value;
                RaisePropertyChanged();
            }
        }
        private IUserDialogs _userDialogs
        {
            get
            {
                return _userDialogsInternal;
            }
            set
            {
                if (object.Equals(_userDialogsInternal, value))
                    return;
                _userDialogsInternal = value;
                RaisePropertyChanged();
            }
        }
        private ISessionService _session
        {
            get
            {
                return _sessionInternal;
            }
            set
            {
                if (object.Equals(_sessionInternal, value))
                    return;
                _sessionInternal = value;
                RaisePropertyChanged();
            }
        }
        #endregion
        /// <summary>
        /// Parameter order differs from ConnectedDevicePageModel, which takes the session before
        /// the dialogs, so callers passing arguments by position must follow this order.
        /// </summary>
        public NotificationsPageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs, ISessionService session)
        {
            // Each assignment goes through a property setter, so each one also raises a change
            // notification as the object is built.
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
            _session = session;
        }
        public override void Init(object initData)
        {
            base.Init(initData);
        }

        public Command NotificationClicked
        {
            // Each read builds a new Command instance, so two reads of this property never return
            // the same object.
            get
            {
                return new Command(() =>
                {
                });
            }
        }

    }
}
