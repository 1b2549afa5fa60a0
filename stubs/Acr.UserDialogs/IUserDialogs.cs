// Stands in for Acr.UserDialogs' IUserDialogs: the dialog calls the app makes.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        /// <summary>
        /// Shows an alert and returns at once; the user dismisses it with the OK button.
        /// </summary>
        IDisposable Alert(string message, string title = null, string okText = null);

        IDisposable Alert(AlertConfig config);

        /// <summary>
        /// Shows an alert; the task completes when the user has pressed OK.
        /// </summary>
        Task AlertAsync(string message, string title = null, string okText = null);

        /// <summary>
        /// True when the user pressed the OK button (the next queued answer equals OkText).
        /// </summary>
        Task<bool> ConfirmAsync(ConfirmConfig config);

        IDisposable Toast(string title, TimeSpan? dismissTimer = null);

        IDisposable Toast(ToastConfig config);

        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true);

        void ShowLoading(string title = null);

        void HideLoading();
    }

    /// <summary>
    /// A loading indicator with a percentage.
    /// </summary>
    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }

        int PercentComplete { get; set; }

        bool IsShowing { get; }

        void Show();

        void Hide();
    }
}
