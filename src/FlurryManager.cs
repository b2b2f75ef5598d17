/// <summary>
/// The game's purchase, achievement and tutorial analytics events. The analytics service cannot be
/// had, so each event is written to the game's Log.
/// </summary>
public class FlurryManager : Singleton<FlurryManager>
{
	/// <summary>
	/// Each name here is the text sent to LogEvent, which writes it to the game's Log after a
	/// "Flurry: " prefix. The achievement events come in plain and timed pairs. For timed ones, the
	/// timing itself comes from LogEvent's pTimed flag, not from the name.
	/// </summary>
	public const string EVENT_COMPLETE_ACHIEVEMENT = "Complete Achievement";
	public const string EVENT_COMPLETE_TIMED_ACHIEVEMENT = "Complete Timed Achievement";
	public const string EVENT_PASSEDIN_ACHIEVEMENT = "Passed In Achievement";
	public const string EVENT_PASSEDIN_TIMED_ACHIEVEMENT = "Passed In Timed Achievement";
	public const string EVENT_START_TIMED_ACHIEVEMENT = "Start Timed Achievement";
	/// <summary>
	/// Single-purpose events for gem swaps, model recruiting and unlocking, energy purchases and
	/// the round tutorial's start and finish. Each string is spelled out in full, with spaces, as
	/// it appears in the log.
	/// </summary>
	public const string EVENT_GEM_TO_CASH_SWAP = "Gem To Cash Swap";
	public const string EVENT_RECRUIT_MODEL = "Recruit Model";
	public const string EVENT_UNLOCK_MODEL = "Unlock Model";
	public const string EVENT_ENERGY_ATTEMPT = "Energy Attempt";
	public const string EVENT_ENERGY_COMPLETE = "Energy Complete";
	public const string EVENT_START_ROUND_TUTORIAL = "Start Round Tutorial";
	public const string EVENT_FINISH_ROUND_TUTORIAL = "Finish Round Tutorial";
	/// <summary>
	/// The cash and diamond groups have one constant per price tier: attempt, complete and deal
	/// complete. The number in a constant's name is the tier's price without its point, and the
	/// same price written with its point ends the text, so EVENT_CASH_ATTEMPT_1999 logs "Cash
	/// Attempt 19.99".
	/// </summary>
	public const string EVENT_CASH_ATTEMPT_299 = "Cash Attempt 2.99";
	public const string EVENT_CASH_ATTEMPT_499 = "Cash Attempt 4.99";
	public const string EVENT_CASH_ATTEMPT_999 = "Cash Attempt 9.99";
	public const string EVENT_CASH_ATTEMPT_1999 = "Cash Attempt 19.99";
	public const string EVENT_CASH_ATTEMPT_4999 = "Cash Attempt 49.99";
	public const string EVENT_CASH_ATTEMPT_9999 = "Cash Attempt 99.99";
	public const string EVENT_CASH_COMPLETE_299 = "Cash Complete 2.99";
	public const string EVENT_CASH_COMPLETE_499 = "Cash Complete 4.99";
	public const string EVENT_CASH_COMPLETE_999 = "Cash Complete 9.99";
	public const string EVENT_CASH_COMPLETE_1999 = "Cash Complete 19.99";
	public const string EVENT_CASH_COMPLETE_4999 = "Cash Complete 49.99";
	public const string EVENT_CASH_COMPLETE_9999 = "Cash Complete 99.99";
	public const string EVENT_CASH_DEAL_COMPLETE_299 = "Cash Deal Complete 2.99";
	public const string EVENT_CASH_DEAL_COMPLETE_499 = "Cash Deal Complete 4.99";
	public const string EVENT_CASH_DEAL_COMPLETE_999 = "Cash Deal Complete 9.99";
	public const string EVENT_CASH_DEAL_COMPLETE_1999 = "Cash Deal Complete 19.99";
	public const string EVENT_CASH_DEAL_COMPLETE_4999 = "Cash Deal Complete 49.99";
	public const string EVENT_CASH_DEAL_COMPLETE_9999 = "Cash Deal Complete 99.99";
	/// <summary>
	/// The diamond tiers mirror the cash tiers above price for price, so a purchase at a given tier
	/// can be logged under either currency with the same suffix.
	/// </summary>
	public const string EVENT_DIAMONDS_ATTEMPT_299 = "Diamonds Attempt 2.99";
	public const string EVENT_DIAMONDS_ATTEMPT_499 = "Diamonds Attempt 4.99";
	public const string EVENT_DIAMONDS_ATTEMPT_999 = "Diamonds Attempt 9.99";
	public const string EVENT_DIAMONDS_ATTEMPT_1999 = "Diamonds Attempt 19.99";
	public const string EVENT_DIAMONDS_ATTEMPT_4999 = "Diamonds Attempt 49.99";
	public const string EVENT_DIAMONDS_ATTEMPT_9999 = "Diamonds Attempt 99.99";
	public const string EVENT_DIAMONDS_COMPLETE_299 = "Diamonds Complete 2.99";
	public const string EVENT_DIAMONDS_COMPLETE_499 = "Diamonds Complete 4.99";
	public const string EVENT_DIAMONDS_COMPLETE_999 = "Diamonds Complete 9.99";
	public const string EVENT_DIAMONDS_COMPLETE_1999 = "Diamonds Complete 19.99";
	public const string EVENT_DIAMONDS_COMPLETE_4999 = "Diamonds Complete 49.99";
	public const string EVENT_DIAMONDS_COMPLETE_9999 = "Diamonds Complete 99.99";
	public const string EVENT_DIAMONDS_DEAL_COMPLETE_299 = "Diamonds Deal Complete 2.99";
	public const string EVENT_DIAMONDS_DEAL_COMPLETE_499 = "Diamonds Deal Complete 4.99";
	public const string EVENT_DIAMONDS_DEAL_COMPLETE_999 = "Diamonds Deal Complete 9.99";
	public const string EVENT_DIAMONDS_DEAL_COMPLETE_1999 = "Diamonds Deal Complete 19.99";
	public const string EVENT_DIAMONDS_DEAL_COMPLETE_4999 = "Diamonds Deal Complete 49.99";
	public const string EVENT_DIAMONDS_DEAL_COMPLETE_9999 = "Diamonds Deal Complete 99.99";

	/// <summary>Logs an event; a timed event is one that measures how long it lasts.</summary>
	public void LogEvent(string pEventName, bool pTimed = false)
	{
		// If no Log instance exists, the event is dropped and nothing is thrown. A timed event
		// gets only a " (timed)" marker after its name; nothing here measures or ends a duration.
		if (Log.Instance != null) Log.Instance.Add("Flurry: " + pEventName + (pTimed ? " (timed)" : string.Empty));
	}
}
