// Stands in for FormsToolkit's MessagingService: hands each call on to Xamarin.Forms'
// MessagingCenter with this one service as sender and subscriber. A message with a payload and
// one without are kept apart (MessagingCenter keys by name and payload type).
using System;
using Xamarin.Forms;

namespace FormsToolkit
{
    public interface IMessagingService
    {
        void Subscribe(string message, Action<IMessagingService> callback);

        void Subscribe<TArgs>(string message, Action<IMessagingService, TArgs> callback);

        void SendMessage(string message);

        void SendMessage<TArgs>(string message, TArgs args);

        void Unsubscribe(string message);

        void Unsubscribe<TArgs>(string message);
    }

    public class MessagingService : IMessagingService
    {
        private static readonly MessagingService _current = new MessagingService();

        private MessagingService()
        {
        }

        public static MessagingService Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Each call adds another handler. The callback itself goes to MessagingCenter (no
        /// wrapper), so its target is held as MessagingCenter holds it.
        /// </summary>
        public void Subscribe(string message, Action<IMessagingService> callback)
        {
            MessagingCenter.Subscribe<MessagingService>(this, message, callback);
        }

        public void Subscribe<TArgs>(string message, Action<IMessagingService, TArgs> callback)
        {
            MessagingCenter.Subscribe<MessagingService, TArgs>(this, message, callback);
        }

        /// <summary>
        /// Runs the handlers on the calling thread, before returning.
        /// </summary>
        public void SendMessage(string message)
        {
            MessagingCenter.Send(this, message);
        }

        public void SendMessage<TArgs>(string message, TArgs args)
        {
            MessagingCenter.Send(this, message, args);
        }

        /// <summary>
        /// Drops every handler of this message without a payload; those with one stay.
        /// </summary>
        public void Unsubscribe(string message)
        {
            MessagingCenter.Unsubscribe<MessagingService>(this, message);
        }

        public void Unsubscribe<TArgs>(string message)
        {
            MessagingCenter.Unsubscribe<MessagingService, TArgs>(this, message);
        }
    }
}
