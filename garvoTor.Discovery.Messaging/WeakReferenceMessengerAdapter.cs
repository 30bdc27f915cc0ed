/*
 * Forwards IMessenger calls to CommunityToolkit's WeakReferenceMessenger, which holds recipients
 * weakly so that registering alone does not keep them alive.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace garvoTor.Discovery.Messaging
{
    public class WeakReferenceMessengerAdapter : IMessenger
    {
        private readonly WeakReferenceMessenger _messenger;

        public WeakReferenceMessengerAdapter(WeakReferenceMessenger? messenger = null)
        {
            // Falls back to the shared Default instance, so adapters built without an argument all
            // share one set of registrations.
            _messenger = messenger ?? WeakReferenceMessenger.Default;
        }

        public void Send<TMessage>(TMessage message) where TMessage : class
        {
            _messenger.Send(message);
        }

        public void Register<TMessage>(object recipient, MessageHandler<object, TMessage> handler)
            where TMessage : class
        {
            // The toolkit throws if this recipient already has a handler registered for TMessage.
            _messenger.Register(recipient, handler);
        }

        public void UnregisterAll(object recipient)
        {
            _messenger.UnregisterAll(recipient);
        }
    }
}
