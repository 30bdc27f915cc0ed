/*
 * Severity levels for log messages, where Debug is the zero default value.
 */
namespace garvoTor.Discovery.Messaging
{
    public enum MessageType
    {
        Debug,
        Information,
        Warning,
        Error
    }
}
