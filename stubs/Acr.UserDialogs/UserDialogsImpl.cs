// Stands in for Acr.UserDialogs' implementation on the phone: records each dialog instead of
// drawing it, and answers confirms from the answers a test queued.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    internal class UserDialogsImpl : IUserDialogs
    {
        private readonly object _loadingLock = new object();
        private ProgressDialog _loading;

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            UserDialogs.Record("Alert", title, message);
            return new Dismissed();
        }

        public IDisposable Alert(AlertConfig config)
        {
            return Alert(config.Message, config.Title, config.OkText);
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            Alert(message, title, okText);
            // Completes at once, unlike Acr.UserDialogs, whose task completes only when the user
            // dismisses the alert.
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            UserDialogs.Record("Confirm", config.Title, config.Message);
            // Unlike Acr.UserDialogs, which waits for the user, the answer is taken from the
            // queued answers at once; when none is queued, the cancel text is used.
            var answer = UserDialogs.NextAnswer(config.CancelText);
            return Task.FromResult(answer == config.OkText);
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            UserDialogs.Record("Toast", null, title);
            return new Dismissed();
        }

        public IDisposable Toast(ToastConfig config)
        {
            // The config's position and colours are ignored here; the library applies them.
            return Toast(config.Message, config.Duration);
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true)
        {
            var dialog = new ProgressDialog(title);
            if (show)
            {
                dialog.Show();
            }
            return dialog;
        }

        /// <summary>
        /// One loading indicator at a time: a second call replaces the first.
        /// </summary>
        public void ShowLoading(string title = null)
        {
            lock (_loadingLock)
            {
                _loading?.Hide();
                _loading = (ProgressDialog)Loading(title);
            }
        }

        /// <summary>
        /// Safe to call when nothing is loading.
        /// </summary>
        public void HideLoading()
        {
            lock (_loadingLock)
            {
                _loading?.Hide();
                _loading = null;
            }
        }

        private class Dismissed : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private class ProgressDialog : IProgressDialog
        {
            public ProgressDialog(string title)
            {
                Title = title;
            }

            public string Title { get; set; }

            public int PercentComplete { get; set; }

            public bool IsShowing { get; private set; }

            public void Show()
            {
                if (IsShowing)
                {
                    return;
                }
                IsShowing = true;
                UserDialogs.Record("Loading", Title, null);
            }

            public void Hide()
            {
                IsShowing = false;
            }

            public void Dispose()
            {
                Hide();
            }
        }
    }
}
