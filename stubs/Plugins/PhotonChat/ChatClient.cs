// Stands in for Photon Chat's ChatClient, the game's side of the chat service. The service is the one every game on the machine
// reaches: the chat stand-in in the server stand-in's process (stubs/GameServer/Chat.cs), found through the setting
// PHOTON_CHAT_URL (for example http://127.0.0.1:5000/chat). A background thread sends the operations in order and polls for
// what reached this client; Service() delivers the callbacks on the caller's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;

namespace ExitGames.Client.Photon.Chat
{
    public class ChatClient
    {
        const int PollInterval = 100;	// milliseconds between two polls when nothing is sent

        static readonly HttpClient http = new HttpClient();

        readonly IChatClientListener listener;
        readonly Queue<Action> incoming = new Queue<Action>();	// callbacks for Service(), from the background thread
        readonly Queue<KeyValuePair<string, Dictionary<string, string>>> outgoing = new Queue<KeyValuePair<string, Dictionary<string, string>>>();
        readonly AutoResetEvent wake = new AutoResetEvent(false);
        readonly HashSet<string> subscriptions = new HashSet<string>();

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

        // Clients with the same app id and region share the service's channels.
        public bool Connect(string appId, string appVersion, string userId, AuthenticationValues authValues)
        {
            if (string.IsNullOrEmpty(appId) || (State != ChatState.Uninitialized && State != ChatState.Disconnected)) return false;
            string url = Environment.GetEnvironmentVariable("PHOTON_CHAT_URL");
            if (string.IsNullOrEmpty(url))
            {
                UnityEngine.Debug.LogWarning("Photon Chat: no chat service to connect to (PHOTON_CHAT_URL is not set)");
                return false;
            }
            UserId = userId;
            State = ChatState.ConnectingToFrontEnd;
            subscriptions.Clear();
            lock (outgoing) outgoing.Clear();
            Send("connect", "app", appId, "region", ChatRegion, "user", userId);
            new Thread(() => Run(url.TrimEnd('/'))) { IsBackground = true, Name = "Photon Chat" }.Start();
            return true;
        }

        public void Disconnect()
        {
            if (State == ChatState.Uninitialized || State == ChatState.Disconnected || State == ChatState.Disconnecting) return;
            subscriptions.Clear();
            State = ChatState.Disconnecting;
            Send("disconnect");
        }

        // Delivers the callbacks that arrived since the last call.
        public void Service()
        {
            Action[] callbacks;
            lock (incoming) { callbacks = incoming.ToArray(); incoming.Clear(); }
            foreach (Action callback in callbacks) callback();
        }

        // Each channel is confirmed by its own OnSubscribed, followed by its last messagesFromHistory messages (all when negative).
        public bool Subscribe(string[] channels, int messagesFromHistory = 0)
        {
            if (!CanChat || channels == null || channels.Length == 0) return false;
            subscriptions.UnionWith(channels);
            Send("subscribe", "channels", string.Join("\n", channels), "history", messagesFromHistory.ToString());
            return true;
        }

        void Receive(string channelName, string[] senders, object[] messages)
        {
            ChatChannel c;
            if (!PublicChannels.TryGetValue(channelName, out c)) PublicChannels[channelName] = c = new ChatChannel(channelName);
            for (int i = 0; i < messages.Length; i++) c.Add(senders[i], messages[i]);
            listener.OnGetMessages(channelName, senders, messages);
        }

        // Sends to every client subscribed to the channel, this one included; the service keeps it in the channel's history.
        // Messages travel as text (the game sends strings).
        public bool PublishMessage(string channelName, object message)
        {
            if (!CanChat || string.IsNullOrEmpty(channelName) || !subscriptions.Contains(channelName)) return false;
            Send("publish", "channel", channelName, "message", Convert.ToString(message));
            return true;
        }

        // Reaches every client connected under the target user id, and comes back to this one, in the private channel "own id:other id".
        public bool SendPrivateMessage(string target, object message)
        {
            if (!CanChat || string.IsNullOrEmpty(target)) return false;
            Send("private", "target", target, "message", Convert.ToString(message));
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

        void Send(string operation, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1] ?? string.Empty;
            lock (outgoing) outgoing.Enqueue(new KeyValuePair<string, Dictionary<string, string>>(operation, form));
            wake.Set();
        }

        void Deliver(Action callback)
        {
            lock (incoming) incoming.Enqueue(callback);
        }

        // The background thread: the operations posted in order, then what reached this client fetched, until this client
        // is disconnected or the service is lost.
        void Run(string url)
        {
            string clientId = null;
            try
            {
                while (true)
                {
                    KeyValuePair<string, Dictionary<string, string>> op;
                    while (TryTake(out op))
                    {
                        if (clientId != null) op.Value["client"] = clientId;
                        string answer = Post(url + "/" + op.Key, op.Value);
                        if (op.Key == "connect")
                        {
                            clientId = answer;
                            Deliver(() =>
                            {
                                if (State != ChatState.ConnectingToFrontEnd) return;
                                State = ChatState.ConnectedToFrontEnd;
                                listener.OnChatStateChange(State);
                                listener.OnConnected();
                            });
                        }
                        else if (op.Key == "disconnect")
                        {
                            Deliver(Disconnected);
                            return;
                        }
                    }
                    string events = Post(url + "/poll", new Dictionary<string, string> { ["client"] = clientId });
                    foreach (JsonElement e in JsonDocument.Parse(events).RootElement.EnumerateArray()) Deliver(Callback(e));
                    wake.WaitOne(PollInterval);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is JsonException)	// a service that stops mid-answer answers empty
            {
                Deliver(() =>
                {
                    UnityEngine.Debug.LogWarning("Photon Chat: lost the chat service at " + url + " (" + ex.Message + ")");
                    Disconnected();
                });
            }
        }

        bool TryTake(out KeyValuePair<string, Dictionary<string, string>> op)
        {
            lock (outgoing) return outgoing.TryDequeue(out op);
        }

        static string Post(string url, Dictionary<string, string> form)
        {
            using (HttpResponseMessage response = http.Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form) }))
            using (StreamReader reader = new StreamReader(response.EnsureSuccessStatusCode().Content.ReadAsStream()))
                return reader.ReadToEnd();
        }

        void Disconnected()
        {
            State = ChatState.Disconnected;
            listener.OnChatStateChange(State);
            listener.OnDisconnected();
        }

        // The callback for one event from the service (Chat.cs): a channel subscribed, public messages, a private message.
        Action Callback(JsonElement e)
        {
            string channelName = e.GetProperty("channel").GetString();
            switch (e.GetProperty("event").GetString())
            {
                case "subscribed":
                    return () =>
                    {
                        if (!PublicChannels.ContainsKey(channelName)) PublicChannels[channelName] = new ChatChannel(channelName);
                        listener.OnSubscribed(new[] { channelName }, new[] { true });
                    };
                case "messages":
                    List<string> senders = new List<string>();
                    List<object> messages = new List<object>();
                    foreach (JsonElement s in e.GetProperty("senders").EnumerateArray()) senders.Add(s.GetString());
                    foreach (JsonElement m in e.GetProperty("messages").EnumerateArray()) messages.Add(m.GetString());
                    return () => Receive(channelName, senders.ToArray(), messages.ToArray());
                default:	// "private"
                    string sender = e.GetProperty("sender").GetString();
                    object message = e.GetProperty("message").GetString();
                    return () =>
                    {
                        ChatChannel ch;
                        if (!PrivateChannels.TryGetValue(channelName, out ch)) PrivateChannels[channelName] = ch = new ChatChannel(channelName) { IsPrivate = true };
                        ch.Add(sender, message);
                        listener.OnPrivateMessage(sender, message, channelName);
                    };
            }
        }
    }
}
