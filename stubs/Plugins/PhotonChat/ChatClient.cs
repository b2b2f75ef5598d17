// Stands in for Photon Chat's ChatClient and the chat service behind it: an in-process hub where clients connected with the same app id share public channels and reach each other's user ids privately; Service() delivers the callbacks.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.Chat
{
    public class ChatClient
    {
        const int HistoryLength = 100;

        // The service side: connected clients and public channel history, per app id.
        static readonly Dictionary<string, List<ChatClient>> clientsByApp = new Dictionary<string, List<ChatClient>>();
        static readonly Dictionary<string, ChatChannel> historyByChannel = new Dictionary<string, ChatChannel>();

        readonly IChatClientListener listener;
        readonly Queue<Action> incoming = new Queue<Action>();
        readonly HashSet<string> subscriptions = new HashSet<string>();
        string appId;

        public readonly Dictionary<string, ChatChannel> PublicChannels = new Dictionary<string, ChatChannel>();
        public readonly Dictionary<string, ChatChannel> PrivateChannels = new Dictionary<string, ChatChannel>();
        public string ChatRegion = "EU";
        public string UserId { get; private set; }
        public ChatState State { get; private set; }
        public bool CanChat { get { return State == ChatState.ConnectedToFrontEnd; } }

        public ChatClient(IChatClientListener listener)
        {
            this.listener = listener;
            State = ChatState.Uninitialized;
        }

        internal static void ResetService()
        {
            clientsByApp.Clear();
            historyByChannel.Clear();
        }

        List<ChatClient> Peers { get { List<ChatClient> l; return appId != null && clientsByApp.TryGetValue(appId, out l) ? l : new List<ChatClient>(); } }

        public bool Connect(string appId, string appVersion, string userId, AuthenticationValues authValues)
        {
            if (string.IsNullOrEmpty(appId) || State == ChatState.ConnectingToFrontEnd || CanChat) return false;
            this.appId = appId;
            UserId = userId;
            State = ChatState.ConnectingToFrontEnd;
            incoming.Enqueue(() =>
            {
                if (State != ChatState.ConnectingToFrontEnd) return;
                List<ChatClient> l;
                if (!clientsByApp.TryGetValue(appId, out l)) clientsByApp[appId] = l = new List<ChatClient>();
                l.Add(this);
                State = ChatState.ConnectedToFrontEnd;
                listener.OnChatStateChange(State);
                listener.OnConnected();
            });
            return true;
        }

        public void Disconnect()
        {
            if (State == ChatState.Uninitialized || State == ChatState.Disconnected || State == ChatState.Disconnecting) return;
            Peers.Remove(this);
            subscriptions.Clear();
            State = ChatState.Disconnecting;
            incoming.Enqueue(() =>
            {
                State = ChatState.Disconnected;
                listener.OnChatStateChange(State);
                listener.OnDisconnected();
            });
        }

        // Delivers the callbacks that arrived since the last call.
        public void Service()
        {
            for (int n = incoming.Count; n > 0 && incoming.Count > 0; n--) incoming.Dequeue()();
        }

        // Each channel is confirmed by its own OnSubscribed, followed by its last messagesFromHistory messages (all when negative).
        public bool Subscribe(string[] channels, int messagesFromHistory = 0)
        {
            if (!CanChat || channels == null || channels.Length == 0) return false;
            foreach (string name in channels)
            {
                subscriptions.Add(name);
                incoming.Enqueue(() =>
                {
                    if (!PublicChannels.ContainsKey(name)) PublicChannels[name] = new ChatChannel(name);
                    listener.OnSubscribed(new[] { name }, new[] { true });
                });
                ChatChannel h;
                if (messagesFromHistory == 0 || !historyByChannel.TryGetValue(appId + "\n" + name, out h)) continue;
                int count = messagesFromHistory < 0 ? h.MessageCount : Math.Min(messagesFromHistory, h.MessageCount);
                if (count == 0) continue;
                string[] senders = h.Senders.GetRange(h.MessageCount - count, count).ToArray();
                object[] messages = h.Messages.GetRange(h.MessageCount - count, count).ToArray();
                incoming.Enqueue(() => Receive(name, senders, messages));
            }
            return true;
        }

        void Receive(string channelName, string[] senders, object[] messages)
        {
            ChatChannel c;
            if (!PublicChannels.TryGetValue(channelName, out c)) PublicChannels[channelName] = c = new ChatChannel(channelName);
            for (int i = 0; i < messages.Length; i++) c.Add(senders[i], messages[i]);
            listener.OnGetMessages(channelName, senders, messages);
        }

        // Sends to every client subscribed to the channel, this one included, and keeps it in the channel's history.
        public bool PublishMessage(string channelName, object message)
        {
            if (!CanChat || string.IsNullOrEmpty(channelName) || !subscriptions.Contains(channelName)) return false;
            string key = appId + "\n" + channelName;
            ChatChannel h;
            if (!historyByChannel.TryGetValue(key, out h)) historyByChannel[key] = h = new ChatChannel(channelName);
            h.Add(UserId, message);
            if (h.MessageCount > HistoryLength) { h.Senders.RemoveAt(0); h.Messages.RemoveAt(0); }
            string sender = UserId;
            foreach (ChatClient c in Peers)
                if (c.subscriptions.Contains(channelName))
                    c.incoming.Enqueue(() => c.Receive(channelName, new[] { sender }, new[] { message }));
            return true;
        }

        // Reaches every client connected under the target user id, and comes back to this one, in the private channel "own id:other id".
        public bool SendPrivateMessage(string target, object message)
        {
            if (!CanChat || string.IsNullOrEmpty(target)) return false;
            string sender = UserId;
            List<ChatClient> receivers = Peers.FindAll(c => c.UserId == target);
            if (!receivers.Contains(this)) receivers.Add(this);
            foreach (ChatClient c in receivers)
            {
                ChatClient r = c;
                string other = r == this ? target : sender;
                r.incoming.Enqueue(() =>
                {
                    string channelName = r.UserId + ":" + other;
                    ChatChannel ch;
                    if (!r.PrivateChannels.TryGetValue(channelName, out ch)) r.PrivateChannels[channelName] = ch = new ChatChannel(channelName) { IsPrivate = true };
                    ch.Add(sender, message);
                    r.listener.OnPrivateMessage(sender, message, channelName);
                });
            }
            return true;
        }

        // Status updates go to friends; no friend list is kept, so the status reaches no one.
        public bool SetOnlineStatus(int status, object message = null)
        {
            return CanChat;
        }

        public bool TryGetChannel(string channelName, bool isPrivate, out ChatChannel channel)
        {
            return (isPrivate ? PrivateChannels : PublicChannels).TryGetValue(channelName ?? string.Empty, out channel);
        }
    }
}
