/*
 * Backs a modal where the user edits a name, and returns the outcome through a
 * TaskCompletionSource supplied by the caller. Init copies the title, description, current name
 * and completion source out of the ChangeNameCallback it receives. Either button closes the modal
 * and completes that task: submit passes the typed name and cancel passes an empty string, so the
 * caller's await resumes with the result.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.Services;
using System;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class ChangeNameModalPageModel : FreshBasePageModel
    {
        private string title;

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.CurrentCulture)) return;
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        private string description;

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.CurrentCulture)) return;
                description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        private string newName;

        public string NewName
        {
            get => newName;
            set
            {
                if (string.Equals(newName, value, StringComparison.CurrentCulture)) return;
                newName = value;
                // Raising a change for the submit command makes a bound view read the property
                // again, and each read builds a fresh Command.
                RaisePropertyChanged(nameof(OnSubmitButtonPressed));
                RaisePropertyChanged(nameof(NewName));
            }
        }

        private TaskCompletionSource<string> _tcs;

        private TaskCompletionSource<string> tcs
        {
            get => _tcs;
            set
            {
                if (Equals(_tcs, value)) return;
                _tcs = value;
                RaisePropertyChanged(nameof(OnCancelButtonPressed));
                RaisePropertyChanged(nameof(OnSubmitButtonPressed));
                RaisePropertyChanged(nameof(tcs));
            }
        }

        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private IUserDialogs _userDialogs;

        private int errCount;
        private Action<string> _Callback { get; set; }

        public ChangeNameModalPageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // initData must be a ChangeNameCallback. Any other object throws InvalidCastException
            // here, and null fails here or when its members are read below.
            var passed = (ChangeNameCallback) initData;

            Title = passed.Title;
            Description = passed.Description;
            // NewName starts as the current name, so submitting without editing returns that name
            // unchanged.
            NewName = passed.CurrentName;

            tcs = passed.tcs;
        }

        public Command OnCancelButtonPressed => new Command(() =>
        {
            // TaskCompletionSource.SetResult throws if the task already has a result, so this
            // check stops a second run of the command from throwing.
            if (tcs.Task.IsCompleted) return; // a second tap before the modal closed
            CoreMethods.PopPageModel(true, true);
            tcs.SetResult(""); // set blank
        });

        public Command OnSubmitButtonPressed => new Command(() =>
        {
            if (tcs.Task.IsCompleted) return; // a second tap before the modal closed
            CoreMethods.PopPageModel(true, true);
            // The caller's await resumes with whatever NewName holds, which can be empty if the
            // text was erased. That empty result looks the same as a cancel.
            tcs.SetResult(NewName); // set filled
        });
    }
}
