/*
 * Drives the chat panel for the "Region" and "Global" channels, showing each channel's messages as
 * spawned rows in a scroll view and as a short summary in a miniature label. For each channel it
 * keeps a read index and a count of pending messages, and each handler for a ChatClientManager
 * event recomputes pending as the channel's MessageCount minus that index. One coroutine,
 * `__UpdateChatLog`, then shows the pending messages of the current channel one at a time.
 * ScreenDidAppear sets up state on first show and subscribes to the events, and
 * ScreenWillDisappear unsubscribes and restores the ad banner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ExitGames.Client.Photon.Chat;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class ChatClientInterface : Panel
{
	public TextMeshProUGUI lblCurrentChannel;

	public Text lblMiniatureReceiveMessages;

	public InputField lblInputMessage;

	public GameObject minichatGO;

	public GameObject fullscreenChatGO;

	public GameObject regionPage;

	public GameObject globalPage;

	public ScrollRect regionMessagesParent;

	public ScrollRect globalMessagesParent;

	/// <summary>
	/// Maps each sender name to the color it got on first sight, kept for the panel's lifetime. It
	/// is created in the first ScreenDidAppear, and ShowMessage logs an error while it is still
	/// null.
	/// </summary>
	public Dictionary<string, Color> namesWithColor;

	/// <summary>
	/// Records whether the ad banner was showing when the screen appeared, so ScreenWillDisappear
	/// can show it again.
	/// </summary>
	private bool _wasIAdsActive;

	private bool _isInited;

	/// <summary>
	/// Guards `__UpdateChatLog` so only one copy runs. It is cleared when the coroutine ends and
	/// when the screen hides, which lets UpdateChatLog start a new one.
	/// </summary>
	private bool _isUpdating;

	private bool _isMinichatShowing;

	/// <summary>
	/// When true the fullscreen window is hidden and only the miniature view is in use.
	/// </summary>
	private bool _isMiniatureWindow;

	/// <summary>
	/// Holds the spawned message rows per channel name, with only "Region" and "Global" as keys.
	/// ShowMessage skips the scroll and miniature refresh for any other channel.
	/// </summary>
	private Dictionary<string, List<ChatMessageObject>> messagesList;

	/// <summary>
	/// Set from OnPanelPress. While it is true the update coroutine waits in 0.1 s steps, so no row
	/// is added while the list is being dragged.
	/// </summary>
	private bool _isDragging;

	/// <summary>
	/// Each pending count pairs with the read index below it as pending = MessageCount - index.
	/// With 25 messages and index 20, 5 are pending, and the coroutine shows messages 20 to 24
	/// until the index reaches 25.
	/// </summary>
	private int _numberOfNewRegionMessages;

	private int _currentRegionMessageIndex;

	private int _numberOfNewGlobalMessages;

	private int _currentGlobalMessageIndex;

	public void BtnAction_ChatToggle()
	{
		_isMiniatureWindow = !_isMiniatureWindow;
		ShowFullscreenChatWindow(!_isMiniatureWindow);
	}

	public void BtnAction_MiniChatToggle()
	{
		_isMinichatShowing = !_isMinichatShowing;
		ShowMiniChatObject(_isMinichatShowing);
	}

	public void BtnAction_CloseWindow()
	{
		_isMiniatureWindow = true;
		ShowFullscreenChatWindow(!_isMiniatureWindow);
	}

	public void BtnAction_SwitchToGlobal()
	{
		// CurrentChannel is still Region at this point, so Region's pending count is refreshed
		// before switching. If Global is already current, only its pending count is refreshed.
		if (ChatClientManager.Instance.CurrentChannelName != ChatClientManager.CHANNEL_GLOBAL)
		{
			_numberOfNewRegionMessages = ChatClientManager.Instance.CurrentChannel.MessageCount - _currentRegionMessageIndex;
			ChatClientManager.Instance.SwitchToChannel(ChatClientManager.CHANNEL_GLOBAL);
			lblCurrentChannel.text = ChatClientManager.Instance.CurrentChannelName;
		}
		else
		{
			_numberOfNewGlobalMessages = ChatClientManager.Instance.CurrentChannel.MessageCount - _currentGlobalMessageIndex;
		}
	}

	public void BtnAction_SwitchToRegion()
	{
		if (ChatClientManager.Instance.CurrentChannelName != ChatClientManager.CHANNEL_REGION)
		{
			// Mirrors BtnAction_SwitchToGlobal: Global's pending count is taken from the channel
			// that is still current before switching to Region.
			_numberOfNewGlobalMessages = ChatClientManager.Instance.CurrentChannel.MessageCount - _currentGlobalMessageIndex;
			ChatClientManager.Instance.SwitchToChannel(ChatClientManager.CHANNEL_REGION);
			lblCurrentChannel.text = ChatClientManager.Instance.CurrentChannelName;
		}
		else
		{
			_numberOfNewRegionMessages = ChatClientManager.Instance.CurrentChannel.MessageCount - _currentRegionMessageIndex;
		}
	}

	public void BtnAction_SendMessage()
	{
		if (!(lblInputMessage.text == string.Empty))
		{
			// Only a single trailing '|' is removed. A '|' elsewhere in the text is sent as typed.
			if (lblInputMessage.text[lblInputMessage.text.Length - 1] == '|')
			{
				lblInputMessage.text = lblInputMessage.text.Remove(lblInputMessage.text.Length - 1);
			}
			string pMessage = lblInputMessage.text;
			// The filter works through `ref`, so the text it returns is the text that gets sent.
			// The input field is cleared only after sending.
			SwearWordsFilter.CheckForSwearWords(ref pMessage);
			ChatClientManager.Instance.SendChatMessage(pMessage);
			lblInputMessage.text = string.Empty;
		}
	}

	public void OnPanelPress(bool pIsPressed)
	{
		_isDragging = pIsPressed;
	}

	public void OnReceivePublicMessage(string pChannelName, string[] pSenders, object[] pMessages)
	{
		if (pChannelName == ChatClientManager.CHANNEL_REGION)
		{
			// The channel is looked up by the name the event passes rather than through
			// CurrentChannel. This keeps the count right for a channel that is not on screen.
			_numberOfNewRegionMessages = ChatClientManager.Instance.CurrentChatClient.PublicChannels[pChannelName].MessageCount - _currentRegionMessageIndex;
		}
		else if (pChannelName == ChatClientManager.CHANNEL_GLOBAL)
		{
			_numberOfNewGlobalMessages = ChatClientManager.Instance.CurrentChatClient.PublicChannels[pChannelName].MessageCount - _currentGlobalMessageIndex;
		}
		else
		{
			UnityEngine.Debug.LogError("Received a message from an unknown channel, it's probably aliens");
		}
	}

	public void OnReceivePrivateMessage(string pSender, object pMessage, string pChannelName)
	{
		// A private message refreshes Region's pending count from whichever channel is current.
		_numberOfNewRegionMessages = ChatClientManager.Instance.CurrentChannel.MessageCount - _currentRegionMessageIndex;
	}

	public void OnJoinChannel(string[] pChannels, bool[] pResults)
	{
		if (pChannels.Length > 0)
		{
			lblCurrentChannel.text = pChannels[0];
		}
		// Switches to the page of the current channel and refreshes its pending count. Any other
		// channel logs an error and falls back to the Region page.
		if (ChatClientManager.Instance.CurrentChannelName == "Region")
		{
			globalPage.SetActive(false);
			regionPage.SetActive(true);
			_numberOfNewRegionMessages = ChatClientManager.Instance.CurrentChannel.MessageCount - _currentRegionMessageIndex;
		}
		else if (ChatClientManager.Instance.CurrentChannelName == "Global")
		{
			regionPage.SetActive(false);
			globalPage.SetActive(true);
			_numberOfNewGlobalMessages = ChatClientManager.Instance.CurrentChannel.MessageCount - _currentGlobalMessageIndex;
		}
		else
		{
			UnityEngine.Debug.LogError("The current channel is neither Region nor Global");
			globalPage.SetActive(false);
			regionPage.SetActive(true);
		}
	}

	public void OnLeaveChannel(string[] pChannels)
	{
	}

	public override void Initialize()
	{
		base.Initialize();
		ShowMiniChatObject(false);
		UpdateChatLog();
	}

	public override IEnumerator ScreenDidAppear()
	{
		// Hides the banner while chat is open and remembers its state for ScreenWillDisappear.
		_wasIAdsActive = Singleton<AdManager>.Instance.IsBannerShowing;
		Singleton<AdManager>.Instance.HideBanner();
		// On first show, up to the last 10 messages of each channel are queued for replay. For
		// example, 25 region messages give pending 10 and index 15, while 4 messages give pending
		// 4 and index 0. A channel that has not been joined keeps pending 10 and index 0.
		if (!_isInited)
		{
			_isMiniatureWindow = true;
			_isInited = true;
			_isDragging = false;
			_numberOfNewRegionMessages = 10;
			_numberOfNewGlobalMessages = 10;
			if (ChatClientManager.Instance.CurrentChatClient.PublicChannels.ContainsKey(ChatClientManager.CHANNEL_REGION))
			{
				_numberOfNewRegionMessages = Mathf.Min(_numberOfNewRegionMessages, ChatClientManager.Instance.CurrentChatClient.PublicChannels[ChatClientManager.CHANNEL_REGION].MessageCount);
				_currentRegionMessageIndex = ChatClientManager.Instance.CurrentChatClient.PublicChannels[ChatClientManager.CHANNEL_REGION].MessageCount - _numberOfNewRegionMessages;
			}
			if (ChatClientManager.Instance.CurrentChatClient.PublicChannels.ContainsKey(ChatClientManager.CHANNEL_GLOBAL))
			{
				_numberOfNewGlobalMessages = Mathf.Min(_numberOfNewGlobalMessages, ChatClientManager.Instance.CurrentChatClient.PublicChannels[ChatClientManager.CHANNEL_GLOBAL].MessageCount);
				_currentGlobalMessageIndex = ChatClientManager.Instance.CurrentChatClient.PublicChannels[ChatClientManager.CHANNEL_GLOBAL].MessageCount - _numberOfNewGlobalMessages;
			}
			if (_currentRegionMessageIndex < 0)
			{
				_currentRegionMessageIndex = 0;
			}
			if (_currentGlobalMessageIndex < 0)
			{
				_currentGlobalMessageIndex = 0;
			}
			if (ChatClientManager.Instance.CurrentChannelName != string.Empty)
			{
				lblCurrentChannel.text = ChatClientManager.Instance.CurrentChannelName;
			}
			namesWithColor = new Dictionary<string, Color>();
			messagesList = new Dictionary<string, List<ChatMessageObject>>();
			messagesList.Add("Region", new List<ChatMessageObject>());
			messagesList.Add("Global", new List<ChatMessageObject>());
			ShowMiniChatObject(false);
		}
		// Subscriptions are added on every appearance and removed with matching delegates in
		// ScreenWillDisappear. Delegates built from the same method compare equal, so `-=` removes
		// them.
		ChatClientManager.e_OnPublicMsgReceived += new Action<string, string[], object[]>(OnReceivePublicMessage);
		ChatClientManager.e_OnPrivateMsgReceived += new Action<string, object, string>(OnReceivePrivateMessage);
		ChatClientManager.e_OnJoinChannel += new Action<string[], bool[]>(OnJoinChannel);
		ChatClientManager.e_OnLeaveChannel += new Action<string[]>(OnLeaveChannel);
		ChatClientManager.e_OnUpdateChatLog += new Action(UpdateChatLog);
		UpdateChatLog();
		yield return 0;
	}

	public override IEnumerator ScreenWillDisappear()
	{
		yield return StartCoroutine(base.ScreenWillDisappear());
		ChatClientManager.e_OnPublicMsgReceived -= new Action<string, string[], object[]>(OnReceivePublicMessage);
		ChatClientManager.e_OnPrivateMsgReceived -= new Action<string, object, string>(OnReceivePrivateMessage);
		ChatClientManager.e_OnJoinChannel -= new Action<string[], bool[]>(OnJoinChannel);
		ChatClientManager.e_OnLeaveChannel -= new Action<string[]>(OnLeaveChannel);
		ChatClientManager.e_OnUpdateChatLog -= new Action(UpdateChatLog);
		_isUpdating = false;	// hiding the screen stops its chat log coroutine; it starts again when the screen appears
		if (_wasIAdsActive)
		{
			Singleton<AdManager>.Instance.ShowBanner(true);
		}
	}

	/// <summary>
	/// Starts the coroutine by name only when none is running. StopCoroutine with a string affects
	/// only coroutines that were started by string.
	/// </summary>
	private void UpdateChatLog()
	{
		if (!_isUpdating)
		{
			_isUpdating = true;
			StopCoroutine("__UpdateChatLog");
			StartCoroutine("__UpdateChatLog");
		}
	}

	/// <summary>
	/// Reports "not connected" and ends if the client is not at ConnectedToFrontEnd. Otherwise it
	/// resolves the current channel and loops without end, showing one pending message of the
	/// current channel every 0.31 s. The loop ends only when the Global index runs past the stored
	/// senders, or when the coroutine is stopped.
	/// </summary>
	public IEnumerator __UpdateChatLog()
	{
		if (!_isInited)
		{
			Initialize();
		}
		if (ChatClientManager.Instance.ClientState != ChatState.ConnectedToFrontEnd)
		{
			ShowMessage("Service", "Not connected to chat service yet.");
			yield return new WaitForSeconds(0.31f);
		}
		else
		{
			// Public channel names come first and private names after them. The private flag below
			// is therefore set when the index lands at or past the count of public channels.
			List<string> channels = new List<string>(ChatClientManager.Instance.CurrentChatClient.PublicChannels.Keys);
			int countOfPublicChannels = channels.Count;
			channels.AddRange(ChatClientManager.Instance.CurrentChatClient.PrivateChannels.Keys);
			if (channels.Count > 0)
			{
				int previouslySelectedChannelIndex = ChatClientManager.Instance.CurrentChannelIndex;
				int channelIndex = channels.IndexOf(ChatClientManager.Instance.CurrentChannelName);
				// An unknown current channel name falls back to index 0, the first public channel.
				ChatClientManager.Instance.CurrentChannelIndex = ((channelIndex >= 0) ? channelIndex : 0);
				ChatClientManager.Instance.IsPrivateChatting = (ChatClientManager.Instance.CurrentChannelIndex >= countOfPublicChannels);
				ChatClientManager.Instance.CurrentChannelName = channels[ChatClientManager.Instance.CurrentChannelIndex];
				if (ChatClientManager.Instance.CurrentChannelIndex != previouslySelectedChannelIndex && ChatClientManager.Instance.IsPrivateChatting)
				{
					// The name is split on ':' into at most 3 parts, and the second part is taken
					// as the private receiver ID.
					string[] pieces = ChatClientManager.Instance.CurrentChannelName.Split(new char[1]
					{
						':'
					}, 3);
					ChatClientManager.Instance.PrivateReceiverID = pieces[1];
				}
				if (ChatClientManager.Instance.CurrentChannel != null)
				{
					while (true)
					{
						while (_isDragging)
						{
							yield return new WaitForSeconds(0.1f);
						}
						if (ChatClientManager.Instance.CurrentChannelName == ChatClientManager.CHANNEL_REGION && _numberOfNewRegionMessages > 0)
						{
							// Shows the message at the Region read index, then advances the index
							// and reduces the pending count by one.
							string sender2 = ChatClientManager.Instance.CurrentChannel.Senders[_currentRegionMessageIndex];
							object message2 = ChatClientManager.Instance.CurrentChannel.Messages[_currentRegionMessageIndex];
							ShowMessage(sender2, message2.ToString());
							_currentRegionMessageIndex++;
							_numberOfNewRegionMessages--;
							yield return new WaitForSeconds(0.31f);
						}
						else if (ChatClientManager.Instance.CurrentChannelName == ChatClientManager.CHANNEL_GLOBAL && _numberOfNewGlobalMessages > 0)
						{
							// Ends the coroutine once the Global index reaches the number of
							// stored senders. It clears `_isUpdating` so the next UpdateChatLog
							// can restart it.
							if (ChatClientManager.Instance.CurrentChannel.Senders.Count <= _currentGlobalMessageIndex)
							{
								_isUpdating = false;
								yield break;
							}
							string sender = ChatClientManager.Instance.CurrentChannel.Senders[_currentGlobalMessageIndex];
							object message = ChatClientManager.Instance.CurrentChannel.Messages[_currentGlobalMessageIndex];
							ShowMessage(sender, message.ToString());
							_currentGlobalMessageIndex++;
							_numberOfNewGlobalMessages--;
							yield return new WaitForSeconds(0.31f);
						}
						// Waits a frame on each pass, so the loop does not spin when nothing is
						// pending.
						yield return new WaitForEndOfFrame();
					}
				}
			}
		}
		// Reached only when not connected, when there are no channels, or when CurrentChannel is
		// null. Region's pending count is cleared in those cases.
		_numberOfNewRegionMessages = 0;
		_isUpdating = false;
	}

	public void ShowFullscreenChatWindow(bool pShouldBeShown)
	{
		StartCoroutine(__ShowFullscreenChatWindow(pShouldBeShown));
	}

	/// <summary>
	/// Showing activates the object before playing the animation. Hiding plays the animation, waits
	/// 1 s for it, then deactivates the window and hides the mini chat.
	/// </summary>
	private IEnumerator __ShowFullscreenChatWindow(bool pShouldBeShown)
	{
		if (pShouldBeShown)
		{
			fullscreenChatGO.SetActive(true);
			_animatorComponent.Play("ShowFullscreen");
		}
		else
		{
			_animatorComponent.Play("HideFullscreen");
			yield return new WaitForSeconds(1f);
			fullscreenChatGO.SetActive(false);
			ShowMiniChatObject(false);
		}
	}

	public void ShowMessageDelayed(string pSender, string pMessage, float pDelay)
	{
		StartCoroutine(__ShowMessageDelayed(pSender, pMessage, pDelay));
	}

	private IEnumerator __ShowMessageDelayed(string pSender, string pMessage, float pDelay)
	{
		yield return new WaitForSeconds(pDelay);
		ShowMessage(pSender, pMessage);
	}

	/// <summary>
	/// Spawns a row for one message under the current channel's scroll content, with Region as the
	/// fallback, and colors it by sender. It then scrolls to the bottom and rebuilds the miniature
	/// label from the channel's last messages.
	/// </summary>
	public void ShowMessage(string pSender, string pMessage)
	{
		lblMiniatureReceiveMessages.text = string.Empty;
		GameObject objectInstance = UnityEngine.Object.Instantiate(Resources.Load("InterfaceObjects_New/ChatMessageObject"), Vector3.zero, Quaternion.identity) as GameObject;
		ScrollRect messagesParent;
		if (ChatClientManager.Instance.CurrentChannelName == "Region")
		{
			messagesParent = regionMessagesParent;
		}
		else if (ChatClientManager.Instance.CurrentChannelName == "Global")
		{
			messagesParent = globalMessagesParent;
		}
		else
		{
			UnityEngine.Debug.LogError("The current channel is neither Region nor Global");
			messagesParent = regionMessagesParent;
		}
		// Passing false keeps the prefab's local layout under the scroll content.
		objectInstance.transform.SetParent(messagesParent.content, false);
		ChatMessageObject objectComponent = objectInstance.GetComponent<ChatMessageObject>();
		// A sender's first message picks and stores a new color, and later messages reuse it.
		if (namesWithColor != null && !namesWithColor.ContainsKey(pSender))
		{
			Color messageColor = GetRandomReadableColor();
			namesWithColor.Add(pSender, messageColor);
			objectComponent.ChangeMessage(pSender, pMessage, messageColor);
		}
		else if (namesWithColor != null)
		{
			objectComponent.ChangeMessage(pSender, pMessage, namesWithColor[pSender]);
		}
		else
		{
			UnityEngine.Debug.LogError("Dictionary containing the colors with names does not exist");
		}
		if (messagesList.ContainsKey(ChatClientManager.Instance.CurrentChannelName))
		{
			messagesList[ChatClientManager.Instance.CurrentChannelName].Add(objectComponent);
			// Tweens verticalNormalizedPosition to 0, the bottom of the list, over 0.4 s so the
			// newest row comes into view.
			DOTween.To(() => messagesParent.verticalNormalizedPosition, delegate(float x)
			{
				messagesParent.verticalNormalizedPosition = x;
			}, 0.0f, 0.4f);
			// The label is rebuilt from at most the last 4 stored messages. With 10 messages, i
			// runs from 6 to 9, and with 2 messages it runs from 0 to 1.
			for (int i = (ChatClientManager.Instance.CurrentChannel.Messages.Count - 4 >= 0) ? (ChatClientManager.Instance.CurrentChannel.Messages.Count - 4) : 0; i < ChatClientManager.Instance.CurrentChannel.Messages.Count; i++)
			{
				pSender = ChatClientManager.Instance.CurrentChannel.Senders[i];
				pMessage = ChatClientManager.Instance.CurrentChannel.Messages[i].ToString();
				if (!namesWithColor.ContainsKey(pSender))
				{
					namesWithColor.Add(pSender, GetRandomReadableColor());
				}
				lblMiniatureReceiveMessages.text = lblMiniatureReceiveMessages.text + "<color=#" + HexConverter.ColorToHex(namesWithColor[pSender]) + ">" + pSender + ":</color> " + pMessage;
				// Adds a newline between entries but not after the last one.
				if (i < ChatClientManager.Instance.CurrentChannel.MessageCount - 1)
				{
					lblMiniatureReceiveMessages.text += "\n";
				}
			}
		}
	}

	private Color GetRandomReadableColor()
	{
		// Each RGB component falls between 0.4 and 0.9, which avoids very dark and very bright
		// names. Alpha is fixed at 0.65.
		return new Color(UnityEngine.Random.Range(0.4f, 0.9f), UnityEngine.Random.Range(0.4f, 0.9f), UnityEngine.Random.Range(0.4f, 0.9f), 0.65f);
	}

	public void ShowMiniChatObject(bool pShouldBeShown)
	{
		if (pShouldBeShown)
		{
			minichatGO.GetComponent<Animator>().Play("ChatOverviewShow");
		}
		else
		{
			minichatGO.GetComponent<Animator>().Play("ChatOverviewHide");
		}
	}
}
