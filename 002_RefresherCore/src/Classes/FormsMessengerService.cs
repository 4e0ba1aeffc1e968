/*
 * Single shared IMessenger backed by Xamarin.Forms MessagingCenter, where each message type's full
 * name serves as the channel, so only subscribers registered for that exact type receive a send.
 */
using System;
using RefresherCore.Interfaces;
using Xamarin.Forms;

namespace RefresherCore.Classes
{
    public class FormsMessengerService : IMessenger
    {
        /// <summary>
        /// Lazy in its default mode builds the one instance on first use of Instance, even when
        /// several threads ask at once.
        /// </summary>
        private static readonly Lazy<FormsMessengerService> Lazy = new Lazy<FormsMessengerService>(() => new FormsMessengerService());

        public static IMessenger Instance => Lazy.Value;

        private FormsMessengerService()
        {
        }

        public void Send<TMessage>(TMessage message, object sender = null) where TMessage : IMessage
        {
            if(sender == null) sender = new object();
            // The key comes from the compile-time TMessage, so a SystemMessageModel sent as
            // BaseMessageModel reaches only BaseMessageModel subscribers.
            MessagingCenter.Send(sender, typeof(TMessage).FullName, message);
        }

        public void Subscribe<TMessage>(object subscriber, Action<object, TMessage> callback) where TMessage : IMessage
        {
            MessagingCenter.Subscribe(subscriber, typeof(TMessage).FullName, callback);
        }

        public void Unsubscribe<TMessage>(object subscriber) where TMessage : IMessage
        {
            MessagingCenter.Unsubscribe<object, TMessage>(subscriber, typeof(TMessage).FullName);
        }
    }
}
