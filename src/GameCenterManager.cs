/*
 * Wraps Unity's Social API for sign-in, leaderboards and achievements. IsGameCenterActive and
 * IsUserAuthenticated both return false as written. Because of that, Authenticate only logs, the
 * show-UI methods do nothing and ReportScore returns false. Sign-in passes one of two callbacks,
 * and each clears _isAuthenticating when it runs; the user-requested one also opens the
 * leaderboard on success or shows a failure window. The achievements from each successful load are
 * kept in _achievements, where IsAchievementComplete, GetAchievement and AddAchievementProgress
 * read them.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public class GameCenterManager : Singleton<GameCenterManager>
{
	bool _isAuthenticating;
	bool _isUserRequestingAuthentication;
	IAchievement[] _achievements;

	#region == LEADERBOARDS ==
	public static string LEADERBOARD_LEVEL = "Highest_Level_Unlocked";
	public static string LEADERBOARD_SOFTCASH = "Most_Gold";
	public static string LEADERBOARD_HARDCASH = "Most_Gems";
	public static string LEADERBOARD_WOOD = "Most_Wood";
	public static string LEADERBOARD_IRON = "Most_Iron";
	public static string LEADERBOARD_ELIXIR = "Most_Elixir";
	public static string LEADERBOARD_DRAGON_KILLS = "Dragons_Defeated";
	#endregion

	#region == Initialization == 

	/// <summary>
	/// Starts a sign-in the user did not ask for, so a failure shows no window.
	/// </summary>
	public void Initialize()
	{
		_instance = this;
		_isAuthenticating = false;
		_isUserRequestingAuthentication = false;
		Authenticate(false);
	}

	public void Authenticate(bool pIsUserRequested)
	{
		// Blocks overlapping sign-ins until one of the callbacks clears the flag.
		if (_isAuthenticating)
		{
			Log.Instance.Add("Is Authenticating");
			return;
		}

		if (IsGameCenterActive())
		{
			if (!IsUserAuthenticated())
			{
				// Begin authentication
				_isAuthenticating = true;
				// The user-requested callback also opens the leaderboard on success and can show
				// the failure window.
				if(pIsUserRequested)
				{
					Social.localUser.Authenticate(ProcessUserRequestedAuthentication);
				}else{
					Social.localUser.Authenticate(ProcessInitialAuthentication);
				}
				Log.Instance.Add("Authenticating User: " + Social.localUser.userName);
			}
			else
			{
				Log.Instance.Add("User already authenticated");
			}
		}
		else
		{
			Log.Instance.Add("Game Center not active.");
		}
	}
	#endregion
	#region == Public Methods == 

	public bool IsGameCenterActive()
	{
		bool isActive = false;
		return isActive;
	}

	public bool IsUserAuthenticated()
	{
		bool isAuthenticated = false;
		return isAuthenticated;
	}

	void ProcessInitialAuthentication(bool success)
	{
		if(success)
		{
			Log.Instance.Add("Authenticated, checking achievements");
			// Load achievement information
			LoadAchievements();
			GameCenterPlatform.ShowDefaultAchievementCompletionBanner (true);
		}
		else
		{
			Log.Instance.Add ("Failed to authenticate");
		}
		_isAuthenticating = false;
	}

	void ProcessUserRequestedAuthentication(bool success)
	{
		if (success)
		{
			Log.Instance.Add("Authenticated, checking achievements");
			// Load achievement information
			LoadAchievements();
			GameCenterPlatform.ShowDefaultAchievementCompletionBanner (true);
			Social.ShowLeaderboardUI ();
		}
		else
		{
			Log.Instance.Add ("Failed to authenticate");
			// The failure window appears only when ShowLeaderboardUI set the request flag; the
			// flag is cleared below either way.
			if(_isUserRequestingAuthentication)
			{
				Singleton<MenuManager>.Instance.DisplayGameCenterFailWindow();
			}
		}
		_isAuthenticating = false;
		_isUserRequestingAuthentication = false;
	}
	
	public void ShowAchievementUI()
	{

		if (IsGameCenterActive() && IsUserAuthenticated())
		{
			Social.ShowAchievementsUI();
		}
	}	

	public void ShowLeaderboardUI()
	{
		if (IsGameCenterActive ())
		{

			if(IsUserAuthenticated())
			{
				Social.ShowLeaderboardUI();
			}else{
				// Set before Authenticate so that the callback knows the user asked and can show
				// the failure window.
				_isUserRequestingAuthentication = true;
				Authenticate(true);
			}
		}
	}	
	public bool ReportScore(string pLeaderboardID, int pScore)
	{
		if (!IsGameCenterActive())
		{
			return false;
		}

		if (!IsUserAuthenticated())
		{
			return false;
		}

		bool success = false;
		
		// The callback records and logs the result that Social reports.
		Social.ReportScore(pScore, pLeaderboardID, (bool result) =>{
			if (result) {
				success = true;
				Log.Instance.Add ("Successfully reported score");
			} else {
				success = false;
				Log.Instance.Add ("Failed to report score");
			}
		});
		return success;
	}
	
	public bool AddAchievementProgress(string achievementID, float percentageToAdd)
	{
		IAchievement achievement = GetAchievement(achievementID);

		if (achievement != null)
		{
			// Adds to the cached percentage, so 40 completed plus 25 reports 65. With no cached
			// entry, percentageToAdd is reported as the total.
			return ReportAchievementProgress(achievementID, (float)achievement.percentCompleted + percentageToAdd);
		}

		return ReportAchievementProgress(achievementID, percentageToAdd);
	}

	public bool ReportAchievementProgress(string achievementID, float progressCompleted)
	{
		// Checks Social.localUser directly rather than IsUserAuthenticated.
		if (Social.localUser.authenticated)
		{
			if (!IsAchievementComplete(achievementID))
			{
				bool success = false;
				Social.ReportProgress(achievementID, progressCompleted, (result) => {
					if (result)
					{
						success = true;
						// Reloads achievements so that the cache reflects the new progress.
						LoadAchievements();
						Log.Instance.Add("Successfully reported progress");
					}
					else
					{
						success = false;
						Log.Instance.Add("Failed to report progress");
					}
				});
				return success;
			}
			// Achievement was already unlocked, so just return true
			return true;
		}

		Log.Instance.Add("ERROR: GameCenter user not authenticated");
		return false;
	}

	public void ResetAchievements()
	{
		GameCenterPlatform.ResetAllAchievements(ResetAchievementsHandler);
	}
	#endregion;

	#region == Private Methods == 

	void LoadAchievements()
	{
		Social.LoadAchievements(ProcessLoadedAchievements);
	}

	/// <summary>
	/// The old cache is dropped first, so an empty result leaves _achievements null and every
	/// lookup then misses.
	/// </summary>
	void ProcessLoadedAchievements(IAchievement[] achievements)
	{
		if(_achievements != null)
		{
			_achievements = null;
		}

		if(achievements.Length == 0)
		{
			Log.Instance.Add("Error: no achievements found");
		}
		else
		{
			Log.Instance.Add("Got " + achievements.Length + " achievements");
			_achievements = achievements;
		}
	}

	public bool IsAchievementComplete(string achievementID)
	{
		if (_achievements != null)
		{
			foreach (IAchievement achievement in _achievements)
			{
				// Both the ID and the completed flag must match; an unknown ID counts as not
				// complete.
				if (achievement.id == achievementID && achievement.completed)
				{
					return true;
				}
			}
		}
		return false;
	}

	IAchievement GetAchievement(string achievementID)
	{
		if (_achievements != null)
		{
			foreach (IAchievement achievement in _achievements)
			{
				if (achievement.id == achievementID)
				{
					return achievement;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// On success the cache is dropped and reloaded, so stale completion data is not reused.
	/// </summary>
	void ResetAchievementsHandler(bool status)
	{
		if(status)
		{
			if (_achievements != null)
			{
				_achievements = null;
			}
			LoadAchievements();
			Log.Instance.Add("Achievements successfully reset!");
		}
		else
		{
			Log.Instance.Add("Achievements reset failure!");
		}
	}
	#endregion;
}
