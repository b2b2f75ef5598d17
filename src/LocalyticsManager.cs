/*
 * Formats analytics events as text lines and writes them to the game's Log instead of sending them
 * anywhere. TrackEvent builds one line from the event name, then the attributes, then the player
 * id held in CustomerId, and the EVENT_ constants are the names callers pass. Nothing is queued,
 * so an event tracked while no Log instance exists is lost.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The game's analytics events with their attributes. The analytics service cannot be had, so each
/// event is written to the game's Log.
/// </summary>
public static class LocalyticsManager
{
	/// <summary>
	/// The constant values are the event names exactly as they appear in the logged line, spaces
	/// and capitals kept.
	/// </summary>
	public const string EVENT_SPECIAL_ATTACK_USED = "Special Attack Used";
	public const string EVENT_INSTANT_BUY_POPUP = "Instant Buy Popup";
	public const string EVENT_INSTANT_BUY_BUY_CLICKED = "Instant Buy Buy Clicked";
	public const string EVENT_INSTANT_BUY_CANCELED = "Instant Buy Canceled";
	public const string EVENT_LEVEL_STARTED = "Level Started";
	public const string EVENT_LEVEL_COMPLETED = "Level Completed";
	public const string EVENT_LEVEL_REVIVE = "Level Revive";
	public const string EVENT_LEVEL_TRY_AGAIN = "Level Try Again";
	public const string EVENT_LEVEL_RETREAT = "Level Retreat";
	public const string EVENT_ITEM_EQUIPPED = "Item Equipped";
	public const string EVENT_CASTLE_OBJECT_PLACED = "Castle Object Placed";
	public const string EVENT_QUESTS_BUTTON_TAPPED = "Quests Button Tapped";
	public const string EVENT_HOME_CASTLE_TAPPED = "Home Castle Tapped";
	public const string EVENT_BLIMP_TAPPED = "Blimp Tapped";
	public const string EVENT_ZONE_BOAT_TAPPED = "Zone Boat Tapped";
	public const string EVENT_NOT_ENOUGH_RESOURCES_POPUP = "Not Enough Resources Popup";
	public const string EVENT_NOT_ENOUGH_RESOURCES_CANCELED = "Not Enough Resources Canceled";
	public const string EVENT_NOT_ENOUGH_RESOURCES_GET_MORE_CLICKED = "Not Enough Resources Get More Clicked";
	public const string EVENT_AUTHORIZED = "Authorized";
	public const string EVENT_TUTORIAL_COMPLETED = "Tutorial Completed";
	public const string EVENT_USERNAME_ENTRY_WINDOW = "Username Entry Window";
	public const string EVENT_SHOW_NEXT_CINEMATIC = "Show Next Cinematic";

	/// <summary>The player id the events are attributed to.</summary>
	public static string CustomerId { get; set; }

	/// <summary>Tracks an event; pAttachCustomerId attributes it to the player.</summary>
	public static void TrackEvent(string pEventName, Dictionary<string, string> pAttributes = null, bool pAttachCustomerId = false)
	{
		string text = "Localytics: " + pEventName;
		// A null or empty dictionary adds nothing; otherwise the pairs are joined in the
		// dictionary's enumeration order, so {level=3, hero=2} on EVENT_LEVEL_STARTED gives
		// "Localytics: Level Started {level=3, hero=2}".
		if (pAttributes != null && pAttributes.Count > 0)
			text += " {" + string.Join(", ", pAttributes.Select(a => a.Key + "=" + a.Value).ToArray()) + "}";
		// CustomerId is read at call time, and a null id still appends "customer=" with nothing
		// after it.
		if (pAttachCustomerId)
			text += " customer=" + CustomerId;
		// Add is called with its default type, so the line reaches the engine's plain Debug.Log
		// output.
		if (Log.Instance != null) Log.Instance.Add(text);
	}
}
