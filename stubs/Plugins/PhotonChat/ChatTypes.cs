// Stands in for Photon Chat's types (ExitGames.Client.Photon.Chat): ChatChannel, ChatState, ChatUserStatus, IChatClientListener, AuthenticationValues.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnecting, Disconnected }

    /// <summary>
    /// Only Online is defined here, unlike Photon Chat, whose ChatUserStatus also has Offline,
    /// Invisible, Away and other statuses.
    /// </summary>
    public static class ChatUserStatus
    {
        public const int Online = 2;
    }

    public class AuthenticationValues
    {
    }

    public interface IChatClientListener
    {
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    // The messages of one channel as this client has received them.
    public class ChatChannel
    {
        public readonly string Name;
        public readonly List<string> Senders = new List<string>();
        public readonly List<object> Messages = new List<object>();

        public ChatChannel(string name) { Name = name; }

        public bool IsPrivate { get; internal set; }
        public int MessageCount { get { return Messages.Count; } }

        public void Add(string sender, object message)
        {
            Senders.Add(sender);
            Messages.Add(message);
        }

        public void ClearMessages()
        {
            Senders.Clear();
            Messages.Clear();
        }
    }
}
