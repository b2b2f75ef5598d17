/*
 * Wraps a Photon Chat ChatClient in a single scene object: it connects under the player's name,
 * subscribes to the region and global channels, tracks the selected channel and passes incoming
 * messages and channel changes to UI code through static events. Connect builds a fresh client and
 * starts a coroutine that retries after five seconds without OnConnected, and Update must keep
 * calling Service for any callback to arrive. The selection (name, index, private flag and channel
 * object) is rebuilt from the client's public-then-private channel list in OnSubscribed and
 * SwitchToChannel, and sending, posting and trimming all act on it. Local posts cap the selected
 * channel's log at maxCachedMsgs entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon.Chat;

public class ChatClientManager : MonoBehaviour, IChatClientListener 
{
	/// <summary>
	/// Each event is raised only after a null check, so with no listeners the call is skipped.
	/// </summary>
	public static event Action<string, string[], object[]> e_OnPublicMsgReceived;
	public static event Action<string, object, string> e_OnPrivateMsgReceived;
	public static event Action<string[], bool[]> e_OnJoinChannel;
	public static event Action<string[]> e_OnLeaveChannel;
	public static event Action e_OnUpdateChatLog;

	/// <summary>
	/// Connect ignores calls while _isConnecting is set, and the retry coroutine keeps waiting only
	/// while it stays set.
	/// </summary>
	bool _isConnecting = false;
	bool _isConnected = false;
	
	//------- SETTINGS ------------
	string chatAppId = "YOUR_PHOTON_CHAT_APP_ID";
	string[] channelsToSubscribe = new string[]{CHANNEL_REGION, CHANNEL_GLOBAL};		// which channels to automatically join
	/// <summary>
	/// One flag per auto-subscribed channel; OnSubscribed sets them by the number of channels
	/// joined so far, and switches to the default channel once all are set.
	/// </summary>
	bool[] channelsSubcribedTo = new bool[2];
	int historyLengthToFetch = 30;		// the amount of messages to fetch when subscribing. server limits to 100 currently
	int maxCachedMsgs = 100;			// the amount of messages actually stored in the open channel
	string defaultChannel = CHANNEL_GLOBAL;		// the first selected channel.

	/// <summary>
	/// Stays null until Connect runs, so ClientState, channel lookup and sending need Connect
	/// first.
	/// </summary>
	ChatClient _chatClient;
	/// <summary>
	/// Refreshed only by TryGetSelectedChannel, so setting CurrentChannelName alone leaves this
	/// pointing at the previous channel.
	/// </summary>
	ChatChannel _selectedChannel;
	int _selectedChannelIndex;
	string _selectedChannelName = string.Empty;
	string _userName = string.Empty;
	string _roomChannel;
	bool _isFullScreen = false;
	bool _isPrivateChatting = false;
	string _privateReceiverID = string.Empty;
	Vector2 _scrollPos = Vector2.zero;

	// other options
	public static string CHANNEL_GLOBAL = "Global";
	public static string CHANNEL_REGION = "Region";
	public static string CHANNEL_HELP = "Help";

	// player preference key constants
	public static string PPREFS_USER_NAME = "DF2_CHAT_USER_NAME";

	//User Hints
	public static string WELCOME_TEXT = "Welcome to chat! Offline messages are currently not available. And remember, be respectful :)";
	
	/// <summary>
	/// Commands begin with a backslash, and _SendMessage drops any such text instead of sending it.
	/// </summary>
	public static string HELP_TEXT = "\n\\subscribe <list of channelnames> subscribes channels.\n\\unsubscribe <list of channelnames> leaves channels.\n\\msg <username> <message> send private message to user.\n\\clear clears the current chat tab. private chats get closed.\n\\help gets this help message.";
	
	
	/// <summary>
	/// static reference to singleton
	/// </summary>
	private static ChatClientManager _instance;

	/// <summary>
	/// static singleton providing easy access to the ChatClientManager object and its functions, a'la unity MonoBehaviour GetComponent.
	/// </summary>
	public static ChatClientManager Instance
	{
		// Found lazily with FindObjectOfType on first use; with no instance in the scene it logs
		// and returns null.
		get
		{
			if (_instance == null)
			{
				_instance = ((ChatClientManager)FindObjectOfType(typeof(ChatClientManager)));
				if (_instance == null)
				{
					Debug.Log("Could not locate a ChatClientManager object. You must have exactly one ChatClientManager in the scene.");
				}
			}
			return _instance;
		}
	}

	public ChatState ClientState
	{
		get { return _chatClient.State; }
	}

	public ChatClient CurrentChatClient
	{
		get { return _chatClient; }
	}

	public int CurrentChannelIndex
	{
		get { return _selectedChannelIndex; }
		// Setting the index or name does not refresh the channel object; TryGetSelectedChannel
		// does that.
		set { _selectedChannelIndex = value; }
	}

	public string CurrentChannelName
	{
		get { return _selectedChannelName; }
		set { _selectedChannelName = value; }
	}

	public ChatChannel CurrentChannel
	{
		get { return _selectedChannel;}
	}

	public bool IsPrivateChatting
	{
		get{ return _isPrivateChatting; }
		set{ _isPrivateChatting = value; }
	}

	public string PrivateReceiverID
	{
		get { return _privateReceiverID; }
		set { _privateReceiverID = value; }
	}

	public void OnConnected()
	{
		// Requests history while subscribing, then clears _isConnecting so the retry coroutine
		// stops waiting and, finding _isConnected set, does not reconnect.
		if (channelsToSubscribe != null && channelsToSubscribe.Length > 0)
		{
			_chatClient.Subscribe(channelsToSubscribe, historyLengthToFetch);
		}
		_chatClient.SetOnlineStatus(ChatUserStatus.Online);	// You can set your online state (without a mesage).
		_isConnected = true;
		_isConnecting = false;
		Log.Instance.Add("Connected to Chat Server");
	}
	
	public void OnDisconnected()
	{
		_isConnected = false;
		_isConnecting = false;
		Log.Instance.Add("Disconnected from Chat Server");
	}
	
	public void OnChatStateChange(ChatState pState)
	{
	}

	public void OnSubscribed(string[] pChannels, bool[] pResults)
	{
		// Public channel names come first and private ones after, so any index at or past the
		// public count is a private chat.
		List<string> subbed = new List<string>();
		subbed.AddRange(CurrentChatClient.PublicChannels.Keys);
		int offline = subbed.Count; //it can be offline only because the subscription should contain at least global and region channels
		subbed.AddRange(CurrentChatClient.PrivateChannels.Keys);

		int lastIndex = 0;
		if (subbed.Count > 0)
		{
			lastIndex = subbed.Count - 1;
			CurrentChannelIndex = lastIndex >= 0 ? lastIndex : 0;
			// Selects the most recently listed channel: with Region and Global public and one
			// private chat, index 2 is selected and marked private.
			IsPrivateChatting = CurrentChannelIndex >= offline;
			CurrentChannelName = subbed[CurrentChannelIndex];
			TryGetSelectedChannel (IsPrivateChatting);
	
			if (CurrentChannel != null && CurrentChannel.MessageCount == 0 && CurrentChannelName == defaultChannel)
			{
				PostWelcomeToCurrentChannel();
			}
			// One channel subscribed marks flag 0, two mark flag 1; beyond the array's length
			// nothing is marked.
			if(subbed.Count <= channelsSubcribedTo.Length)
				channelsSubcribedTo[subbed.Count-1] = true;
		}

		bool shouldSetDefaultChannel = true;
		for(int i=0; i<channelsSubcribedTo.Length; ++i)
		{
			// Assigns each flag and stops at the first false one, so the default channel is chosen
			// only when every flag is true.
			if((shouldSetDefaultChannel = channelsSubcribedTo[i]) == false)
				break;
		}
		if(shouldSetDefaultChannel)
			SwitchToChannel(defaultChannel);

		Log.Instance.Add("Joined Channel: " + CurrentChannelName + " Index: " + CurrentChannelIndex + ", out of  " + subbed.Count.ToString());
	}
	
	public void OnUnsubscribed(string[] pChannels)
	{
		if (e_OnLeaveChannel != null)
		{
			e_OnLeaveChannel(pChannels);
		}
		Log.Instance.Add("Left Channel: " + CurrentChannelName);
	}
	
	public void OnGetMessages(string pChannelName, string[] pSenders, object[] pMessages)
	{
		// Trims the selected channel, which need not be pChannelName, before listeners read the
		// new messages.
		TrimCurrentChannelLog();

		if (e_OnPublicMsgReceived != null)
		{
			e_OnPublicMsgReceived(pChannelName, pSenders, pMessages);
		}

	}

	// New private message while this client is online
	public void OnPrivateMessage(string pSender, object pMessage, string pChannelName)
	{
		if (e_OnPrivateMsgReceived != null)
		{
			e_OnPrivateMsgReceived(pSender, pMessage, pChannelName);
		}
	}

	public void OnStatusUpdate(string pUser, int pStatus, bool pGotMessage, object pMessage)
	{
		// Status changes are shown as an info line in the selected channel and also logged as a
		// warning.
		ChatChannel selected = _selectedChannel;
		if (selected != null)
		{
			selected.Add("info", string.Format("{0} is {1}. Msg:{2}", pUser, pStatus, pMessage));
		}
		Debug.LogWarning("status: " + string.Format("{0} is {1}. Msg:{2}", pUser, pStatus, pMessage));
	}

	public void Initialize()
	{
		// _userName stays empty until this runs, so it must come before Connect.
		_userName = GetUserName();
	}
	
	public void Connect()
	{
		if(_isConnecting)
			return;
		
		// An existing client that can already chat is kept; otherwise a new client replaces it.
		if (_chatClient != null && _chatClient.CanChat)
		{
			Log.Instance.Add("Already connected. Not connecting again.");
			return;
		}
			
		Debug.Log("Connecting to Chat Server");
		_isConnected = false;
		_isConnecting = true;
		// The manager is the listener, so the On* callbacks below arrive through Service calls in
		// Update.
		this._chatClient = new ExitGames.Client.Photon.Chat.ChatClient(this);
		_chatClient.ChatRegion = "EU";
		_chatClient.Connect(chatAppId, "1.0", _userName, null);
		StartCoroutine(ActualConnectTimmer());
	}

	IEnumerator ActualConnectTimmer()
	{
		// Counts down frame time for up to five seconds, ending early once OnConnected or
		// OnDisconnected clears _isConnecting.
		float timeOutDelay = 5f;
		float tmrTimeOut = timeOutDelay;
		while(tmrTimeOut > 0 && _isConnecting)
		{
			tmrTimeOut -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}


		// _isConnecting is cleared first because Connect returns at once while it is set; each
		// retry starts its own timer, so attempts repeat until a connection succeeds.
		if (!_isConnected) 
		{
			//Re-try to connect
			_isConnecting = false;
			Log.Instance.Add("Reconnecting to Chat Server");
			this.Connect();
		}	
	}
	
	public void SwitchToChannel(string pChannelName)
	{
		// Rebuilds the same public-then-private list as OnSubscribed and expects at least one
		// subscribed channel.
		List<string> subbed = new List<string>();
		subbed.AddRange(CurrentChatClient.PublicChannels.Keys);
		int offline = subbed.Count; //it can be offline only because the subscription should contain at least global and region channels
		subbed.AddRange(CurrentChatClient.PrivateChannels.Keys);

		// An unknown name falls back to index 0, the first public channel.
		int channelIndex = subbed.IndexOf(pChannelName);
		CurrentChannelIndex = channelIndex >= 0 ? channelIndex : 0;
		IsPrivateChatting = CurrentChannelIndex >= offline;
		CurrentChannelName = subbed[CurrentChannelIndex];

		Debug.Log("Switch Channel: " + TryGetSelectedChannel(IsPrivateChatting));
		if(e_OnJoinChannel != null)
		{
			// Listeners get every subscribed name with a single true result.
			e_OnJoinChannel(subbed.ToArray(), new bool[]{true});
		}
	}
	
	public void OnApplicationQuit()
	{
		if (this._chatClient != null)
		{
			// Disconnects on quit so the server sees the user leave.
			this._chatClient.Disconnect();
		}
	}

	// Regularly call the service method, else we will not get regular message updates.
	public void Update()
	{
		if (this._chatClient != null)
		{
			this._chatClient.Service();
		}
	}

	public void SetUserName(string pName)
	{
		PlayerPrefs.SetString(PPREFS_USER_NAME, pName);
	}

	public string GetUserName()
	{
		// Reads the player's current name from game data, not from the PlayerPrefs key SetUserName
		// writes.
		return GameManager.Instance.playerData.PlayerName;
	}

	public bool TryGetSelectedChannel (bool pIsPrivateChannel = false)
	{
		// Overwrites _selectedChannel with the lookup result for the current name and channel
		// kind.
		return _chatClient.TryGetChannel(_selectedChannelName, pIsPrivateChannel, out _selectedChannel);
	}

	public void SendChatMessage( string pMessage)
	{
		_SendMessage(pMessage, false, string.Empty);
	}

	public void SendPrivateMessage( string pMessage, string pReceiverID)
	{
		_SendMessage(pMessage, true, pReceiverID);
	}

	private void _SendMessage( string pMessage, bool pIsPrivate, string pReceiverID)
	{
		if (string.IsNullOrEmpty(pMessage)) 
		{
			return;
		}

		// Commands are not sent
		if (pMessage[0].Equals('\\')) 
		{
			return;
		}

		// Private sending needs both the flag and a non-empty receiver; otherwise the text goes to
		// the selected public channel by name.
		if (pIsPrivate && pReceiverID != string.Empty) 
		{
			this._chatClient.SendPrivateMessage(pReceiverID, pMessage);
		} 
		else 
		{
			this._chatClient.PublishMessage (this._selectedChannelName, pMessage);
		}

		pMessage = string.Empty;
	}

	//send welcoming message to a new user joinig the channel
	public void PostWelcomeToCurrentChannel ()
	{
		// Adds the line only to the local channel log and refreshes listeners; nothing is
		// published to the server.
		ChatChannel channel = CurrentChannel;
		if(channel != null)
		{
			channel.Add("Welcome", WELCOME_TEXT);
		}
		else
		{
			Debug.LogError("no channel for welcome msg");
		}
		
		TrimCurrentChannelLog();
		
		if (e_OnUpdateChatLog != null)
		{
			e_OnUpdateChatLog();
		}
	}

	public void PostHelpToCurrentChannel()
	{
		ChatChannel channel = CurrentChannel;
		if(channel != null)
		{
			channel.Add("Info", HELP_TEXT);
		}
		else
		{
			Debug.LogError("no channel for help");
		}
		
		TrimCurrentChannelLog();

		
		if (e_OnUpdateChatLog != null)
		{
			e_OnUpdateChatLog();
		}
}
	
	
	//display default message if there's any missing input
	public void PostLocalSystemMessage(string pMessage)
	{
		// Posts under the sender label "System Message" locally, trims and refreshes listeners
		// even when no channel is selected.
		var channel = CurrentChannel;
		if(CurrentChannel != null)
		{
			CurrentChannel.Add("System Message", pMessage);
		}
		else
		{
			Debug.Log("No Channel To Post Message To");
		}
		
		TrimCurrentChannelLog();

		if (e_OnUpdateChatLog != null)
		{
			e_OnUpdateChatLog();
		}
	}
	
	// Clear the current messages which are in the open channel.
	private void ClearMessages(string pChannelName, bool pIsPrivate)
	{
		// Clears the named channel, not necessarily the selected one, and notifies listeners even
		// when that channel is not found.
		ChatChannel channel;
		if (this._chatClient.TryGetChannel(pChannelName, pIsPrivate, out channel))
		{
			channel.ClearMessages();
		}
		if(e_OnUpdateChatLog != null)
		{
			e_OnUpdateChatLog();
		}
	}

	// shortens the list of senders and messages to maxCachedMsgs (per channel) to not pollute it
	private void TrimCurrentChannelLog()
	{
		// Drops the oldest entries from both lists together so senders stay aligned with messages:
		// 130 messages with a cap of 100 removes the first 30.
		if(CurrentChannel != null && CurrentChannel.MessageCount > maxCachedMsgs) {
			var rangeSize = CurrentChannel.MessageCount - maxCachedMsgs;
			CurrentChannel.Messages.RemoveRange(0, rangeSize);
			CurrentChannel.Senders.RemoveRange(0, rangeSize);
		}
	}
}
