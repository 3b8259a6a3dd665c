// Stand-in for the maker's common helpers: queue access, logging, settings and string formatting.
using System;
using System.Configuration;
using System.Globalization;
using System.Messaging;

namespace Fenlalio.CommonLibrary.Helpers
{
    public static class MessageQueueHelper
    {
        /// <summary>
        /// Receives one message whose body was sent as a string; null when none arrives in time.
        /// </summary>
        public static Message ReceiveMessage(string queueName, int timeToWait, ref string lockGuid)
        {
            using (MessageQueue queue = new MessageQueue(queueName) { Formatter = new XmlMessageFormatter(new[] { typeof(string) }) })
            {
                try
                {
                    Message message = queue.Receive(TimeSpan.FromMilliseconds(timeToWait));
                    lockGuid = message.Id;
                    return message;
                }
                catch (MessageQueueException ex) when (ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout || ex.Message == "No Message Available")
                {
                    return null;
                }
            }
        }
    }

    public static class OutboxItemQueueHelper
    {
        /// <summary>
        /// Sends the item's id, as a string, to the queue that the dispatcher job reads.
        /// </summary>
        public static void SendToQueue(string contentClassName, string contentData, long id, int priority)
        {
            using (MessageQueue queue = new MessageQueue(ConfigurationManager.AppSettings["DispatcherQueueJob.MessageQueue"]))
            {
                queue.Send(new Message(id.ToString()) { Priority = (MessagePriority)priority });
            }
        }
    }
}

namespace Fenlalio.CommonLibrary.Common.Helpers
{
    public class LogHelper
    {
        public static LogHelper Instance { get; } = new LogHelper();

        public void Error(Exception ex) => Write("ERROR", ex.ToString());

        public void Error(string message) => Write("ERROR", message);

        public void Warn(string message) => Write("WARN", message);

        private static void Write(string level, string message) => Console.WriteLine($"{level} {message}");
    }
}

namespace Fenlalio.CommonLibrary.Common
{
    public static class CommonSettings
    {
        public static string ApplicationName => ConfigurationManager.AppSettings["ApplicationName"];

        public static string SystemUserCode => ConfigurationManager.AppSettings["SystemUserCode"];

        public static string SystemCompanyCode => ConfigurationManager.AppSettings["SystemCompanyCode"];
    }
}

namespace Fenlalio.CommonLibrary.Generics
{
    public static class StringExtensions
    {
        public static string FormatWith(this string format, string cultureName, params object[] args)
        {
            return string.Format(CultureInfo.GetCultureInfo(cultureName), format, args);
        }
    }
}
