// Stand-in for CSock.Message (outside socket client library): the messages exchanged with the
// head-office socket server, and the command text of pushed notifications.
using System;

namespace CSock.Message
{
    public enum MessageType
    {
        Default = 0
    }

    /// <summary>A message sent to or pushed by the server.</summary>
    public class MessageDataPacket
    {
        public string ClientId { get; set; }
        public MessageType MessageType { get; set; }
        public string MessageBody { get; set; }
    }

    /// <summary>A call of "Service:Method" by the server; MessageBody is the JSON array of arguments.</summary>
    public class InvokeMessage
    {
        public string Action { get; set; }
        public string MessageBody { get; set; }
    }

    /// <summary>Commands the server pushes, as "command/data" in MessageBody.</summary>
    public static class Commands
    {
        public const string NotificationNewData = "NotificationNewData";
        public const string DataTrans = "DataTrans";
    }

    public static class NotificationData
    {
        /// <summary>The command part of "command/data".</summary>
        public static string ResloveCommand(string messageBody)
        {
            if (messageBody == null) return string.Empty;
            var idx = messageBody.IndexOf('/');
            return idx < 0 ? messageBody : messageBody.Substring(0, idx);
        }

        /// <summary>The data part of "command/data" as T (enums by number or name).</summary>
        public static T ResloveCommandData<T>(string messageBody)
        {
            var idx = messageBody == null ? -1 : messageBody.IndexOf('/');
            var data = idx < 0 ? string.Empty : messageBody.Substring(idx + 1);
            if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), data, true);
            return (T)Convert.ChangeType(data, typeof(T));
        }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(MessageDataPacket message)
        {
            ReceivedMessage = message;
        }

        public MessageDataPacket ReceivedMessage { get; private set; }
    }

    public class InvokeMessageEventArgs : EventArgs
    {
        public InvokeMessageEventArgs(InvokeMessage message)
        {
            InvokeMessage = message;
        }

        public InvokeMessage InvokeMessage { get; private set; }
        /// <summary>Set by the handler; sent back to the server as the call's result.</summary>
        public object ReturnData { get; set; }
    }
}
