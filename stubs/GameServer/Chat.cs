// Stands in for the Photon Chat service (the cloud that Photon Chat's clients connect to), in the server stand-in's process
// under /chat/: clients connected with the same app id and region share public channels (each keeps its last 100 messages
// for new subscribers) and reach each other's user ids privately. State in memory; a client fetches what reached it by polling.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
    internal class Chat
    {
        private const int HISTORY_LENGTH = 100;

        private class Client
        {
            public string App, UserId;
            public readonly HashSet<string> Channels = new HashSet<string>();
            public readonly List<Dictionary<string, object>> Events = new List<Dictionary<string, object>>();
        }

        private readonly object _lock = new object();
        private readonly Dictionary<string, Client> _clients = new Dictionary<string, Client>();
        // Each public channel's last messages (sender, text), by app + "\n" + channel name.
        private readonly Dictionary<string, List<string[]>> _history = new Dictionary<string, List<string[]>>();

        // The answer to POST /chat/<pOperation> (form fields: client, and the operation's own); null for an unknown client or operation.
        public string Answer(string pOperation, Request pRequest)
        {
            lock (_lock)
            {
                if (pOperation == "connect")
                {
                    string id = Guid.NewGuid().ToString("N");
                    _clients[id] = new Client { App = pRequest["app"] + "\n" + pRequest["region"], UserId = pRequest["user"] };
                    return id;
                }
                Client client;
                if (!_clients.TryGetValue(pRequest["client"], out client)) return null;
                switch (pOperation)
                {
                    case "disconnect":
                        _clients.Remove(pRequest["client"]);
                        return string.Empty;
                    case "subscribe":	// channels: one name a line; history: the last messages to send (all when negative)
                        foreach (string name in pRequest["channels"].Split('\n', StringSplitOptions.RemoveEmptyEntries))
                        {
                            client.Channels.Add(name);
                            client.Events.Add(Event("subscribed", name));
                            int count = pRequest.Int("history");
                            List<string[]> h = History(client.App, name);
                            if (count < 0 || count > h.Count) count = h.Count;
                            if (count > 0) client.Events.Add(Messages(name, h.Skip(h.Count - count)));
                        }
                        return string.Empty;
                    case "publish":	// channel, message: to every subscriber, the sender too
                    {
                        string name = pRequest["channel"];
                        if (!client.Channels.Contains(name)) return "false";
                        string[] message = { client.UserId, pRequest["message"] };
                        List<string[]> h = History(client.App, name);
                        h.Add(message);
                        if (h.Count > HISTORY_LENGTH) h.RemoveAt(0);
                        foreach (Client c in _clients.Values)
                            if (c.App == client.App && c.Channels.Contains(name)) c.Events.Add(Messages(name, new[] { message }));
                        return "true";
                    }
                    case "private":	// target, message: to the target's clients and back to the sender, in the channel "own id:other id"
                        foreach (Client c in _clients.Values)
                            if (c.App == client.App && (c.UserId == pRequest["target"] || c == client))
                            {
                                Dictionary<string, object> e = Event("private", c.UserId + ":" + (c == client ? pRequest["target"] : client.UserId));
                                e["sender"] = client.UserId;
                                e["message"] = pRequest["message"];
                                c.Events.Add(e);
                            }
                        return "true";
                    case "poll":	// what reached this client since its last poll, in order
                        string events = JsonSerializer.Serialize(client.Events);
                        client.Events.Clear();
                        return events;
                }
                return null;
            }
        }

        private List<string[]> History(string pApp, string pChannel)
        {
            List<string[]> h;
            if (!_history.TryGetValue(pApp + "\n" + pChannel, out h)) _history[pApp + "\n" + pChannel] = h = new List<string[]>();
            return h;
        }

        private static Dictionary<string, object> Event(string pType, string pChannel)
        {
            return new Dictionary<string, object> { ["event"] = pType, ["channel"] = pChannel };
        }

        private static Dictionary<string, object> Messages(string pChannel, IEnumerable<string[]> pMessages)
        {
            Dictionary<string, object> e = Event("messages", pChannel);
            e["senders"] = pMessages.Select(m => m[0]).ToArray();
            e["messages"] = pMessages.Select(m => m[1]).ToArray();
            return e;
        }
    }
}
