using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Achievement button that where it check whether or not there's any achievement that is ready to be passed in for
/// rewards.
/// </summary>
public class AchievementButton : MonoBehaviour
{
    [Tooltip("Reference to the counter container")]
    public Image counterContainer = null;

    [Tooltip("Reference to the counter text title in the hierarchy of this achievement button")]
    public TextMeshProUGUI counterTextObject = null;

	// Use this for initialization
	private void Start ()
	{
        AchievementManager.Instance.CheckAchievementsStatus();
	}

    /// <summary>
    /// Update is called once per frame but LateUpdate is called after some other methods have run first
    /// during a frame, otherwise it'll count the achievement as not ready to be passed in
    /// - for example, BuildingManager's Update() will finish the level, but AchievementForm's
    /// Update() won't be called yet, so it'll think the achievement is not ready yet.
    /// </summary>
    private void LateUpdate()
    {
        int _achievementReadyCount = 0; // Keep track of how many achievements are ready to be passed in, default to 0

        for(int i = 0; i < GameManager.Instance.AchievementDataList.Count; ++i)
        {
            AchievementData _achievement = GameManager.Instance.AchievementDataList[i];
            bool _isUnlocked = GameManager.Instance.AchievementDataList[i].requiredLevel <= GameManager.Instance.playerData.PlayerLevel;
            bool _isReadyToPassIn = _achievement.GetPlayerAchievementStatus() == AchievementStatus.ReadyToPassIn;
            bool _meetsPreReq = _achievement.MeetsPreReq();
            if(_isUnlocked && _isReadyToPassIn && _meetsPreReq)
            {
                _achievementReadyCount++;
            }
        }

        if(_achievementReadyCount > 0)
        {
            counterContainer.gameObject.SetActive(true);
            _achievementReadyCount = _achievementReadyCount > 99 ? 99 : _achievementReadyCount;
            counterTextObject.text = _achievementReadyCount.ToString();
        }
        else
        {
            counterContainer.gameObject.SetActive(false);
        }
    }
}
