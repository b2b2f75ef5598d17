/*
 * Shows the player's current badge sprite and multiplayer rank number, subscribing to rank-change
 * events in Start and redrawing through _UpdateUI each time one fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class Rank : MonoBehaviour
{
	public Image imgBadge;
	public TMPro.TextMeshProUGUI textValue;

	private BadgeData _currentBadge;

	public void Start()
	{


		GameEventManager.Instance.Subscribe( GameEventType.RankChanged, OnRankChanged );

		_UpdateUI();
	}

	private void _UpdateUI()
	{
		BadgeData badge = Singleton<GameManager>.Instance.playerData.GetCurrentBadge();
		// The sprite is looked up only when the badge id differs from the cached one; the rank
		// text below is refreshed on every call.
		if( _currentBadge == null || _currentBadge.id != badge.id )
		{
			_currentBadge = badge;

			if( imgBadge != null )
			{
				Sprite sprite = _currentBadge != null ? SpriteUtils.Instance.GetBadgeSprite( _currentBadge.spriteName ) : null;
				// A missing sprite leaves the previous image in place.
				if( sprite != null )
				{
					imgBadge.sprite = sprite;
				}
			}
		}

		textValue.text = Singleton<GameManager>.Instance.playerData.MPRanking.ToString();
	}

	private void OnRankChanged( GameEventData gameEventData )
	{
		_UpdateUI();
	}
}
