using UnityEngine;

/// <summary>
/// The game's log of messages, warnings, errors and network traffic (sent, received and requested
/// messages); each entry goes to the engine's Debug output by its type.
/// </summary>
public class Log : MonoBehaviour
{
	public enum EntryType { Message, Warning, Error, SendMsg, ReceiveMsg, RequestMsg }

	public static Log Instance;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this) Instance = null;
	}

	public void Add(string pText, EntryType pType = EntryType.Message)
	{
		switch (pType)
		{
			case EntryType.Warning: Debug.LogWarning(pText); break;
			case EntryType.Error: Debug.LogError(pText); break;
			case EntryType.Message: Debug.Log(pText); break;
			default: Debug.Log("[" + pType + "] " + pText); break;
		}
	}

	public void Warning(string pText)
	{
		Add(pText, EntryType.Warning);
	}

	public void Error(string pText)
	{
		Add(pText, EntryType.Error);
	}
}
