/*
 * Contract for log messages: text plus a severity and an optional exception.
 */
using System;

namespace garvoTor.Discovery.Messaging
{
    public interface ILogMessage : IMessage
    {
        MessageType MessageType { get; set; }
        Exception ExceptionData { get; set; }
    }
}
