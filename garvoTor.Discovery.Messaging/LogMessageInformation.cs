/*
 * Information-level log message holding text and an optional exception, both supplied through the
 * constructor.
 */
using System;

namespace garvoTor.Discovery.Messaging
{
    public class LogMessageInformation : ILogMessage
    {
        /// <summary>
        /// MessageType is not set here, so it keeps the enum's default first member until a caller
        /// assigns it.
        /// </summary>
        public LogMessageInformation(string message, Exception exception = null)
        {
            Message = message;
            ExceptionData = exception;
        }

        public MessageType MessageType { get; set; }
        public string Message { get; set; }
        public Exception ExceptionData { get; set; }
    }
}
