using UnityEngine;

/// <summary>
/// The player's music, sound, vibration and target-assistance preferences, kept in PlayerPrefs
/// (all on until the player turns one off); toggling one raises OnPreferencesChange.
/// </summary>
public class GamePreferences
{
	public static readonly GamePreferences Instance = new GamePreferences();

	public static event System.Action OnPreferencesChange;

	private static string Key(GamePreference pPreference)
	{
		return "GamePreference_" + pPreference;
	}

	public static bool IsPreferanceEnabled(GamePreference pPreference)
	{
		return PlayerPrefs.GetInt(Key(pPreference), 1) == 1;
	}

	public static void TogglePreferance(GamePreference pPreference)
	{
		PlayerPrefs.SetInt(Key(pPreference), IsPreferanceEnabled(pPreference) ? 0 : 1);
		if (OnPreferencesChange != null) OnPreferencesChange();
	}

	public bool GetBool(GamePreference pPreference)
	{
		return IsPreferanceEnabled(pPreference);
	}
}
