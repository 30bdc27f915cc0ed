/*
 * Publish/subscribe abstraction where recipients register typed handlers, senders broadcast a
 * message, and UnregisterAll drops every handler held for a recipient.
 */
namespace garvoTor.Discovery.Messaging
{
    public interface IMessenger
    {
        void Send<TMessage>(TMessage message)
            where TMessage : class;
        void Register<TMessage>(object recipient, CommunityToolkit.Mvvm.Messaging.MessageHandler<object, TMessage> handler)
            where TMessage : class;
        void UnregisterAll(object recipient);
    }
}
