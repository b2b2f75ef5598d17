// Stands in for the Unity engine: Social and Game Center, a sign-in service whose local user is never authenticated and whose reports answer false.
using System;
using UnityEngine.SocialPlatforms;
namespace UnityEngine.SocialPlatforms {
public interface IUserProfile { string userName { get; } }
public interface ILocalUser : IUserProfile {
	void Authenticate(Action<bool> callback);
	bool authenticated { get; }
}
public interface IAchievement {
	string id { get; set; }
	double percentCompleted { get; set; }
	bool completed { get; }
}
internal class LocalUser : ILocalUser {
	public string userName { get { return "Uninitialized"; } }
	public bool authenticated { get { return false; } }
	/// <summary>
	/// The callback runs at once, inside this call, always with false. A platform sign-in reports
	/// back later instead.
	/// </summary>
	public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
}
}
namespace UnityEngine.SocialPlatforms.GameCenter {
public class GameCenterPlatform {
	public static void ShowDefaultAchievementCompletionBanner(bool value) {}
	public static void ResetAllAchievements(Action<bool> callback) { if (callback != null) callback(false); }
}
}
namespace UnityEngine {
public static class Social {
	static readonly ILocalUser s_LocalUser = new LocalUser();
	public static ILocalUser localUser { get { return s_LocalUser; } }
	public static void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
	public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
	public static void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
	public static void ShowAchievementsUI() {}
	public static void ShowLeaderboardUI() {}
}
}
