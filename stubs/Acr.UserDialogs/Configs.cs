// Stands in for Acr.UserDialogs' dialog configurations (AlertConfig, ConfirmConfig, ToastConfig,
// ToastPosition, ProgressDialogConfig): the members the app sets.
using System;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public AlertConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";
    }

    public enum ToastPosition
    {
        Bottom,
        Top
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);

        public ToastPosition Position { get; set; } = ToastPosition.Bottom;

        public System.Drawing.Color? BackgroundColor { get; set; }

        public System.Drawing.Color? MessageTextColor { get; set; }
    }

    /// <summary>
    /// Declared by the app as a field type; it sets no member.
    /// </summary>
    public class ProgressDialogConfig
    {
        public string Title { get; set; }
    }
}
