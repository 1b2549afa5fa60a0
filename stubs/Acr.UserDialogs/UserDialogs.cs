// Stands in for Acr.UserDialogs' UserDialogs entry point: the phone's dialogs, shown to nobody.
// Every dialog is recorded in Shown and printed; a confirm takes the next queued answer.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    /// <summary>
    /// The dialogs of this process. Tests read Shown and queue answers in Answers; the Android
    /// stand-in records Page.DisplayAlert / DisplayActionSheet here as well.
    /// </summary>
    public static class UserDialogs
    {
        /// <summary>
        /// Every dialog shown, in order. Lock on the list itself to read or add.
        /// </summary>
        public static readonly List<ShownDialog> Shown = new List<ShownDialog>();

        /// <summary>
        /// Answers queued by a test: the text of the button pressed, or the text typed into a
        /// prompt. Lock on the queue itself to add.
        /// </summary>
        public static readonly Queue<string> Answers = new Queue<string>();

        private static readonly IUserDialogs _instance = new UserDialogsImpl();

        public static IUserDialogs Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The Android half: the dialogs would be shown over this activity. Nothing is drawn
        /// here, so the activity is not needed.
        /// </summary>
        public static void Init(object activity)
        {
        }

        /// <summary>
        /// Adds a dialog to Shown and prints it as one line.
        /// </summary>
        public static ShownDialog Record(string kind, string title, string message)
        {
            var dialog = new ShownDialog(kind, title, message);
            lock (Shown)
            {
                Shown.Add(dialog);
            }
            Console.WriteLine(dialog.ToString());
            return dialog;
        }

        /// <summary>
        /// The next answer a test queued, or cancelText when none is queued.
        /// </summary>
        public static string NextAnswer(string cancelText)
        {
            lock (Answers)
            {
                return Answers.Count > 0 ? Answers.Dequeue() : cancelText;
            }
        }
    }

    /// <summary>
    /// One dialog as the user saw it.
    /// </summary>
    public sealed class ShownDialog
    {
        public ShownDialog(string kind, string title, string message)
        {
            Kind = kind;
            Title = title;
            Message = message;
        }

        /// <summary>
        /// "Alert", "Confirm", "Toast" or "Loading" here; the Android stand-in adds its own kinds.
        /// </summary>
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        /// <summary>
        /// The line printed for this dialog.
        /// </summary>
        public override string ToString()
        {
            return "[dialog] " + Kind + (string.IsNullOrEmpty(Title) ? "" : " \"" + Title + "\"") + ": " + Message;
        }
    }
}
