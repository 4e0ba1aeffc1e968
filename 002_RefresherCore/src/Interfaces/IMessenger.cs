/*
 * Sends messages to the subscribers of their type.
 */
using System;

namespace RefresherCore.Interfaces
{
    public interface IMessenger
    {
        /// <summary>
        /// When sender is left out, subscribers receive null as the sender.
        /// </summary>
        void Send<TMessage>(TMessage message, object sender = null) where TMessage : IMessage;
        /// <summary>
        /// The callback gets the sender given to Send, then the message.
        /// </summary>
        void Subscribe<TMessage>(object subscriber, Action<object, TMessage> callback) where TMessage : IMessage;
        void Unsubscribe<TMessage>(object subscriber) where TMessage : IMessage;
    }
}
