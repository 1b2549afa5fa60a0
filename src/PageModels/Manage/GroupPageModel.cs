/*
 * Shows one group and the devices in it, and lets the user rename it, replace its picture, delete
 * it, pause or resume all its devices, open its limits page, and open a single device. The group
 * object arrives through Init, which sets the avatar and the edit permissions. Each time the view
 * appears, the group is swapped for its entry in the session's cached group list, and _LoadStuff
 * sorts its devices into the visible and hidden lists. Rename and photo upload hand control to
 * modal pages and resume when those pages report back, through an awaited task or a callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FormsToolkit;
using FreshMvvm;
using IO.Swagger.Model;
using FFImageLoading.Forms;
using Xamarin.Forms;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.Models.Manage.Dashboard;
using BrivoNex.PageModels.Manage.Modals;
using BrivoNex.Services;
using FFImageLoading.Work;
using FFImageLoading.Transformations;

namespace BrivoNex.PageModels.Manage
{

    /// <summary>
    /// Created with its four services by constructor injection, so Init must run before any command
    /// or ViewIsAppearing can use Group.
    /// </summary>
    public class GroupPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Backing fields for the injected services, reached only through the private properties
        /// below.
        /// </summary>
        private IAuthHelper _authHelperInstance;
        private IDataFactory _dataFactoryInstance;
        private IUserDialogs _userDialogsInstance;
        private ISessionService _sessionInstance;
        /// <summary>
        /// Picture bound by the view; Init fills it from the group's avatar or a bundled fallback
        /// image.
        /// </summary>
        private Xamarin.Forms.ImageSource _avatar;
        /// <summary>
        /// Image transformations for the avatar view, set once in the constructor.
        /// </summary>
        private List<ITransformation> _transformations;
        /// <summary>
        /// The group shown; replaced as a whole by Init, ViewIsAppearing and _RefreshGroup, and
        /// changed in place by rename and pause.
        /// </summary>
        private CommonGroupResponse _group;
        /// <summary>
        /// Devices that are shown and auto-shown, rebuilt by _LoadStuff.
        /// </summary>
        private Collection<DeviceWithGroup> _devices;
        /// <summary>
        /// Devices that are not shown, or shown but not auto-shown, rebuilt by _LoadStuff.
        /// </summary>
        private Collection<DeviceWithGroup> _hiddenDevices;
        private ICommand _deviceSelectedCommand;
        private bool _canRenameGroup;
        private bool _canChangeGroupImage;
        private bool _canDeleteGroup;
        /// <summary>
        /// True when no device in the group is enabled; it decides which way the pause command
        /// goes.
        /// </summary>
        private bool _allPaused;
        /// <summary>
        /// Toggled by OnShowHiddenDevicesClicked; Init resets it to false.
        /// </summary>
        private bool _showHiddenDevices;

        #region INJECTED PROPERTIES
        /// <summary>
        /// Each injected service sits behind a private property whose setter raises
        /// PropertyChanged, like the public properties do.
        /// </summary>
        private IAuthHelper _authHelper
        {
            get { return _authHelperInstance; }
            set
            {
                if (Equals(_authHelperInstance, value))
                    return;

                _authHelperInstance = value;
                RaisePropertyChanged("_authHelper");
            }
        }

        private IDataFactory _dataFactory
        {
            get { return _dataFactoryInstance; }
            set
            {
                if (Equals(_dataFactoryInstance, value))
                    return;

                _dataFactoryInstance = value;
                RaisePropertyChanged("_dataFactory");
            }
        }

        private IUserDialogs _userDialogs
        {
            get { return _userDialogsInstance; }
            set
            {
                if (Equals(_userDialogsInstance, value))
                    return;

                _userDialogsInstance = value;
                // Each read of EditImageClicked builds a new Command, so raising it here makes
                // bindings fetch a fresh command.
                RaisePropertyChanged("EditImageClicked");
                RaisePropertyChanged("_userDialogs");
            }
        }

        private ISessionService _session
        {
            get { return _sessionInstance; }
            set
            {
                if (Equals(_sessionInstance, value))
                    return;

                _sessionInstance = value;
                RaisePropertyChanged("_session");
            }
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Assigning a string works here because Xamarin.Forms converts strings to ImageSource
        /// implicitly.
        /// </summary>
        public Xamarin.Forms.ImageSource Avatar
        {
            get { return _avatar; }
            set
            {
                if (Equals(_avatar, value))
                    return;

                _avatar = value;
                RaisePropertyChanged("Avatar");
            }
        }
        
        public List<ITransformation> Transformations
        {
            get { return _transformations; }
            set
            {
                if (Equals(_transformations, value))
                    return;

                _transformations = value;
                RaisePropertyChanged("Transformations");
            }
        }

        public CommonGroupResponse Group
        {
            get { return _group; }
            set
            {
                if (Equals(_group, value))
                    return;

                _group = value;
                RaisePropertyChanged("OnLimitsTapped");

                RaisePropertyChanged("Group");
            }
        }

        public Collection<DeviceWithGroup> Devices
        {
            get { return _devices; }
            set
            {
                if (Equals(_devices, value))
                    return;

                _devices = value;
                RaisePropertyChanged("Devices");
            }
        }


        public Collection<DeviceWithGroup> HiddenDevices
        {
            get { return _hiddenDevices; }
            set
            {
                if (Equals(_hiddenDevices, value))
                    return;

                _hiddenDevices = value;
                RaisePropertyChanged("HiddenDevices");
            }
        }


        public ICommand DeviceSelectedCommand
        {
            get { return _deviceSelectedCommand; }
            private set
            {
                if (Equals(_deviceSelectedCommand, value))
                    return;

                _deviceSelectedCommand = value;
                RaisePropertyChanged("DeviceSelectedCommand");
            }
        }

        /// <summary>
        /// Raises NotAllPaused first, so both bound flags move together.
        /// </summary>
        public bool AllPaused
        {
            get { return _allPaused; }
            set
            {
                if (_allPaused == value)
                    return;

                _allPaused = value;
                RaisePropertyChanged("NotAllPaused");
                RaisePropertyChanged("AllPaused");
            }
        }

        /// <summary>
        /// Inverse of AllPaused, for bindings that cannot negate a value.
        /// </summary>
        public bool NotAllPaused
        {
            get { return !AllPaused; }
        }

        public bool ShowHiddenDevices
        {
            get { return _showHiddenDevices; }
            set
            {
                if (_showHiddenDevices == value)
                    return;

                _showHiddenDevices = value;
                // Derived and command properties are raised along with the flag, so views bound to
                // either side refresh.
                RaisePropertyChanged("DontShowHiddenDevices");
                RaisePropertyChanged("OnShowHiddenDevicesClicked");

                RaisePropertyChanged("ShowHiddenDevices");
            }
        }

        /// <summary>
        /// Inverse of ShowHiddenDevices, for bindings that cannot negate a value.
        /// </summary>
        public bool DontShowHiddenDevices
        {
            get { return !ShowHiddenDevices; }
        }


        public bool CanRenameGroup
        {
            get { return _canRenameGroup; }
            private set
            {
                if (_canRenameGroup == value)
                    return;

                _canRenameGroup = value;
                RaisePropertyChanged("CanRenameGroup");
            }
        }

        public bool CanChangeGroupImage
        {
            get { return _canChangeGroupImage; }
            private set
            {
                if (_canChangeGroupImage == value)
                    return;

                _canChangeGroupImage = value;
                RaisePropertyChanged("EditImageClicked");
                // Raising EditImageClicked lets bindings pick up a new command after the
                // permission changes.
                RaisePropertyChanged("CanChangeGroupImage");
            }
        }

        public bool CanDeleteGroup
        {
            get { return _canDeleteGroup; }
            private set
            {
                if (_canDeleteGroup == value)
                    return;

                _canDeleteGroup = value;
                RaisePropertyChanged("CanDeleteGroup");
            }
        }
        #endregion

        #region COMMANDS

        #region EditImageClicked
        /// <summary>
        /// Each get returns a new Command whose lambda reads CanChangeGroupImage when it runs, not
        /// when it was built.
        /// </summary>
        public Command EditImageClicked
        {
            get
            {
                return new Command(() => {
                    if (CanChangeGroupImage)
                    {
                        // The upload page gets this callback object and calls _UploadPhotoCallback
                        // with the chosen image stream.
                        var cu = new UploadPhotoCallback()
                        {
                            Callback = _UploadPhotoCallback
                        };

                        CoreMethods.PushPageModel<UploadPhotoPageModel>(cu, true, true);
                    }
                    else
                    {
                        // Permission is false only for the default group, because Init sets it
                        // from Group.Default.
                        _userDialogs.Alert("The Guest group cannot be edited.");
                    }
                });
            }
        }
        #endregion

        #region ChangeNameClicked
        /// <summary>
        /// Either warns about the default group or runs the rename flow and awaits it to the end.
        /// </summary>
        public Command ChangeNameClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (!CanRenameGroup)
                    {
                        await _userDialogs.AlertAsync("The Guest group cannot be edited.");
                    }
                    else
                    {
                        await _LaunchNameModal();
                    }
                });
            }
        }
        #endregion

        #region OnCanDeleteGroupClicked
        /// <summary>
        /// Refuses at once for the default group; otherwise asks for confirmation and deletes only
        /// on OK.
        /// </summary>
        public Command OnCanDeleteGroupClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (!CanDeleteGroup)
                    {
                        await _userDialogs.AlertAsync("The Guest group cannot be deleted.");
                        return;
                    }

                    var cc = new ConfirmConfig()
                    {
                        Message = "Are you sure you would like to delete the " + Group.Name + 
                                  " Group? All the devices will be put into your \"Guest\" group.",
                        OkText = "Delete",
                        CancelText = "No",
                        Title = "Delete the " + Group.Name + " Group?"
                    };

                    if (await _userDialogs.ConfirmAsync(cc))
                    {
                        try
                        {
                            // The page is popped only after the delete call returns; on any
                            // failure the page stays and the alert is shown.
                            await _dataFactory.DeleteGroupAsync(Group.Id, CredType.USER);

                            await CoreMethods.PopPageModel(false, true);
                        }
                        catch (Exception e)
                        {
                            await _userDialogs.AlertAsync("The group could not be deleted. Error 92018");
                        }
                    }
                });
            }
        }
        #endregion

        #region OnPauseAllTapped
        /// <summary>
        /// Sends every device the enabled value equal to AllPaused: when all are paused (true) each
        /// is enabled, otherwise each is disabled. With two devices, one enabled, AllPaused is
        /// false, so both are sent false and paused.
        /// </summary>
        public Command OnPauseAllTapped
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // The loading indicator is hidden in the finally block, so it also goes
                        // away when an update throws.
                        _userDialogs.ShowLoading();

                        for (var i = 0; i < Group.Devices.Count; i++)
                        {
                            // Devices are updated one at a time; if one call fails, the devices
                            // before it stay changed on the server and in Group, and the flag is
                            // not toggled.
                            await _dataFactory.UpdateDevice(Group.Devices[i].Id, null, null, AllPaused, null, null, CredType.USER);
                            Group.Devices[i].Enabled = AllPaused;
                        }

                        // Toggled by hand, then _LoadStuff recomputes it from the updated Enabled
                        // values.
                        AllPaused = !AllPaused;
                        RaisePropertyChanged("Group");
                        RaisePropertyChanged("Devices");
                        _LoadStuff();
                    }
                    catch (Exception e)
                    {
                        // Do nothing
                    }
                    finally
                    {
                        _userDialogs.HideLoading();
                    }
                });
            }
        }
        #endregion


        /// <summary>
        /// Opens the portal's limits page for this group inside the in-app browser; any error is
        /// ignored.
        /// </summary>
        public Command OnLimitsTapped
        {
            get
            {
                return new Command(() =>
                {
                    try
                    {
                        // Group.Id is added to the query so the limits page opens on this group.
                        var redirectUrl = LocalSettings.PortalURL + @"/user/limits?hn=true&groupId=" + Group.Id;

                        // The browser loads the auth page first, runs the script from
                        // Tools.CreateAutoAuth, then moves on to RedirectUrl.
                        var webSettings = new WebSettings()
                        {
                            Source = LocalSettings.PortalURL + "/auth",
                            InjectionJS = Tools.CreateAutoAuth(),
                            RedirectUrl = redirectUrl
                        };

                        CoreMethods.PushPageModel<BrowserPageModel>(webSettings, false);
                    }
                    catch (Exception e)
                    {
                        // Do nothing
                    }
                });
            }
        }

        /// <summary>
        /// Flips ShowHiddenDevices; its setter raises the flag, its inverse and this command.
        /// </summary>
        public Command OnShowHiddenDevicesClicked
        {
            get
            {
                return new Command(() =>
                {
                    ShowHiddenDevices = !_showHiddenDevices;
                });
            }
        }


        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Injected services go through their property setters, so each one raises PropertyChanged;
        /// empty lists and the circle crop for the avatar are set before Init runs.
        /// </summary>
        public GroupPageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs, ISessionService session)
        {
            // Injected
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
            _session = session;

            // Configure collection
            Devices = new Collection<DeviceWithGroup>();

            // Configure Collection 
            HiddenDevices = new Collection<DeviceWithGroup>();

            // Configure commands
            DeviceSelectedCommand = new Command<DisplayedDevice>(OnDeviceSelected);

            // Configure transformations
            Transformations = new List<ITransformation>()
            {
                new CircleTransformation()
            };
        }
        #endregion

        #region METHODS
        /// <summary>
        /// The bound item is a DisplayedDevice, and only its Device is passed on to the device
        /// page.
        /// </summary>
        void OnDeviceSelected(DisplayedDevice selectedDevice)
        {
            CoreMethods.PushPageModel<DevicePageModel>(selectedDevice.Device, false, true);
        }
        #endregion

        #region PRIVATE METHODS


        /// <summary>
        /// initData must be a CommonGroupResponse; any other type makes the cast throw.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            Group = (CommonGroupResponse)initData;

            // An empty or null avatar falls back to the bundled generic image.
            if (!string.IsNullOrEmpty(Group.Styles.Avatar))
            {
                Avatar = Group.Styles.Avatar;
            }
            else
            {
                Avatar = "personGeneric.jpg";
            }


            // All three permissions come from the same Default flag: the default group cannot be
            // renamed, re-imaged or deleted.
            CanRenameGroup = !Group.Default.Value;
            CanChangeGroupImage = !Group.Default.Value;
            CanDeleteGroup = !Group.Default.Value;

            // Starts on the visible list each time the page is initialised.
            ShowHiddenDevices = false;
        }

        /// <summary>
        /// Sorts Group.Devices into the visible and hidden lists and recomputes AllPaused; any
        /// exception leaves the earlier lists and flag in place.
        /// </summary>
        void _LoadStuff()
        {
            try
            {
                // With no devices the method returns before touching anything, so Devices,
                // HiddenDevices and AllPaused keep their earlier values.
                if (Group.Devices.Count < 1)
                {
                    return;
                }

                // New lists are built and then assigned, because Collection<T> sends no change
                // events and only a replaced instance makes the bindings refresh.
                var devices = new Collection<DeviceWithGroup>();
                var hiddenDevices = new Collection<DeviceWithGroup>();

                // Starts true and turns false when any enabled device is found.
                AllPaused = true;

                for (var i = 0; i < Group.Devices.Count; i++)
                {

                    if (Group.Devices[i].Enabled.Value)
                        AllPaused = false;

                    // Show and AutoShow are passed through Tools.ParseBool and stored back before
                    // the .Value reads below.
                    Group.Devices[i].Show = Tools.ParseBool(Group.Devices[i].Show);
                    Group.Devices[i].AutoShow = Tools.ParseBool(Group.Devices[i].AutoShow);

                    // Only Show true with AutoShow true goes to Devices. For devices A (show,
                    // auto), B (show, not auto) and C (not shown), Devices is [A] and
                    // HiddenDevices is [B, C].
                    if (Group.Devices[i].Show.Value)
                    {
                        if (!Group.Devices[i].AutoShow.Value)
                        {
                            hiddenDevices.Add(new DeviceWithGroup() { 
                                Group = Group, 
                                Data = Group.Devices[i] 
                            });
                        }
                        else
                        {
                            devices.Add(new DeviceWithGroup() { 
                                Group = Group, 
                                Data = Group.Devices[i] 
                            });
                        }
                    }
                    else
                    {
                        hiddenDevices.Add(new DeviceWithGroup() { 
                            Group = Group, 
                            Data = Group.Devices[i] 
                        });
                    }
                }

                Devices = devices;
                HiddenDevices = hiddenDevices;
            }
            catch (Exception e)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Asks for a new name through the modal, then saves it on the server and in Group.
        /// </summary>
        async Task _LaunchNameModal()
        {
            var cnc = new ChangeNameCallback() { 
                Title = "Rename Group", 
                Description = "What would you like to name this Group?", 
                CurrentName = Group.Name 
            };

            // Waits until the modal completes the task it was given.
            var name = await _RenameGroup(cnc);

            // A null or empty result counts as a cancel: no server call is made.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            try
            {
                _userDialogs.ShowLoading();
                await _dataFactory.UpdateGroupAsync(Group.Id, name, CredType.USER);
                // The local name changes only after the server call succeeds; raising Group
                // refreshes the bound name.
                Group.Name = name;
                RaisePropertyChanged("Group");
                _userDialogs.HideLoading();
            }
            catch (Exception e)
            {
                // An inner exception saying the network is unreachable opens the no-internet
                // modal; every other error gets a generic alert.
                if (e.InnerException?.Message != null && e.InnerException.Message.Contains("Network is unreachable"))
                {
                    _userDialogs.HideLoading();
                    await CoreMethods.PushPageModel<NoInternetModalPageModel>(null, true);
                }
                else
                {
                    _userDialogs.HideLoading();
                    await _userDialogs.AlertAsync("Something went wrong while updating the Group name. Please try again.");
                }
            }
        }

        /// <summary>
        /// The returned task finishes only when the modal sets a result on the completion source
        /// put in cnc.tcs.
        /// </summary>
        Task<string> _RenameGroup(ChangeNameCallback cnc)
        {
            var tcs = new TaskCompletionSource<string>();
            cnc.tcs = tcs;
            CoreMethods.PushPageModel<ChangeNameModalPageModel>(cnc, true, true);
            return tcs.Task;
        }

        /// <summary>
        /// Called by the upload page with the chosen image; async void, so every failure must be
        /// handled in this method.
        /// </summary>
        async void _UploadPhotoCallback(Stream stream)
        {
            _userDialogs.ShowLoading();
            try
            {
                await _dataFactory.UpdateGroupAvatarAsync(Group.Id, stream, CredType.USER);

                // _RefreshGroup catches its own errors; if it fails, Group keeps the old data and
                // the old avatar is used below.
                await _RefreshGroup();
                Avatar = Group.Styles.Avatar;
                // Clears every cached copy of the avatar, so a picture at an unchanged address is
                // fetched again.
                await CachedImage.InvalidateCache(Avatar, FFImageLoading.Cache.CacheType.All, true);
                // Tells other subscribers that the avatar changed.
                MessagingService.Current.SendMessage("ReloadAvatar");
                _userDialogs.HideLoading();
                _userDialogs.Toast(new ToastConfig("Image Uploaded")
                                       {
                                           Duration = TimeSpan.FromSeconds(2),
                                           Position = ToastPosition.Bottom,
                                           BackgroundColor = Tools.ConvertXamarinColorToSystemColor((Color) Xamarin.Forms.Application.Current.Resources["SuccessColor"]),
                                           MessageTextColor = Tools.ConvertXamarinColorToSystemColor((Color) Xamarin.Forms.Application.Current.Resources["SuccessTextColor"])
                                       });
            }
            catch (Exception e)
            {
                _userDialogs.HideLoading();

                // A message with "size limit exceeded" gets a specific toast at the top; any other
                // failure gets a generic toast at the bottom.
                if (e.Message.Contains("size limit exceeded"))
                {
                    _userDialogs.Toast(new ToastConfig("Image is too large.")
                                           {
                                               Duration = TimeSpan.FromSeconds(1.5),
                                               Position = ToastPosition.Top,
                                               BackgroundColor = Tools.ConvertXamarinColorToSystemColor((Color) Xamarin.Forms.Application.Current.Resources["ErrorColor"]),
                                               MessageTextColor = Tools.ConvertXamarinColorToSystemColor((Color) Xamarin.Forms.Application.Current.Resources["ErrorTextColor"])
                                           });
                }
                else
                {
                    _userDialogs.Toast(new ToastConfig("Photo Upload Unsuccessful.")
                    {
                        Duration = TimeSpan.FromSeconds(1.5),
                        Position = ToastPosition.Bottom,
                        BackgroundColor = Tools.ConvertXamarinColorToSystemColor((Color)Xamarin.Forms.Application.Current.Resources["ErrorColor"]),
                        MessageTextColor = Tools.ConvertXamarinColorToSystemColor((Color)Xamarin.Forms.Application.Current.Resources["ErrorTextColor"])
                    });
                }
            }
        }

        /// <summary>
        /// Reloads this group from the server; on failure it shows an alert and leaves Group as it
        /// was.
        /// </summary>
        async Task _RefreshGroup()
        {
            try
            {
                Group = await _dataFactory.GetGroupAsync(Group.Id, CredType.USER);
            }
            catch (Exception e)
            {
                _userDialogs.Alert("Could not load Group information.");
            }
        }
        #endregion

        #region EVENT METHODS

        /// <summary>
        /// Runs each time the page appears; it refreshes Group from the cached lists and rebuilds
        /// the device lists.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // Group is null until Init has run, and there is nothing to match against then.
            if (Group == null)
                return;
            
            Collection<CommonGroupResponse> groups;
            try
            {
                // The user is fetched through the session cache, since its AccountId is needed for
                // the group request.
                var user = await _session.GetCachedAsync("User", _dataFactory.GetAuthenticatedUser(CredType.USER), null, false);
                groups = await _session.GetCachedAsync("Groups",
                    (_dataFactory.GetGroups(user.AccountId, CredType.USER)),
                    null,
                    false);
            }
            catch (Exception)
            {
                // As a failed group refresh does: an alert, and the lists stay as they were.
                _userDialogs.Alert("Could not load Group information.");
                return;
            }
            // Replaces Group with the cached entry that has the same Id; with no match, the
            // current Group is kept.
            foreach (var g in groups)
            {
                if (g.Id != Group.Id) continue;

                Group = g;
                break;
            }

            // Runs whether or not a match was found, so the lists always reflect the current
            // Group.
            _LoadStuff();
        }
        #endregion

    }
}
