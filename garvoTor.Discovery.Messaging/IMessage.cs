/*
 * Base contract shared by all messages, holding a settable text payload.
 */
namespace garvoTor.Discovery.Messaging
{
    public interface IMessage
    {
        string Message { get; set; }
    }
}
