/*
 * Drives one hero portrait in a scrolling reel from that hero's CharacterData. Initialize must run
 * first: it caches the LayoutElement and fixes the normal and focused sizes that Grow and Shrink
 * animate between. UpdateState redraws the lock, fade, healing, party and required-arrow markers
 * from the hero's recruit state and the player's party data. The portrait's size lives only in the
 * LayoutElement's minimum width and height, so the parent layout reflows as the tweens run.
 */
using ExtensionMethods;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeroReelObject : MonoBehaviour
{
	public CharacterData myCharacterData;

	public Image mugshot;

	public Image img_Lock;

	public TextMeshProUGUI lbl_UnlockLevel;

	public GameObject inPartyGO;

	public GameObject partyLeaderGO;

	public Image elementTypeIcon;

	public GameObject isDeadGO;

	public GameObject healingGO;

	public GameObject arrow;

	private LayoutElement layoutElement;

	private Vector2 defaultMugshotSize;

	private Vector2 focusedMugshotSize;

	public void Initialize(CharacterData pCharacterData)
	{
		myCharacterData = pCharacterData;
		if (layoutElement == null)
		{
			layoutElement = GetComponent<LayoutElement>();
		}
		// The size at Initialize becomes the resting size, and focus is 1.5 times it; for example,
		// 100×120 grows to 150×180.
		defaultMugshotSize = new Vector2(layoutElement.minWidth, layoutElement.minHeight);
		focusedMugshotSize = defaultMugshotSize * 1.5f;
		// Only Locked and Unlocked change the look here. Other recruit states keep whatever tint
		// and lock the prefab had until UpdateState runs.
		if (myCharacterData.charState == RecruitState.Locked)
		{
			Lock();
		}
		else if (myCharacterData.charState == RecruitState.Unlocked)
		{
			Unlock();
		}
		// Spaces are stripped from the internal name, so a name like "Dark Knight" looks up
		// "Mugshot_DarkKnight".
		mugshot.sprite = SpriteUtils.Instance.GetMugshotSprite("Mugshot_" + myCharacterData.internalName.Replace(" ", string.Empty));
		Button[] componentsInChildren = base.gameObject.GetComponentsInChildren<Button>();
		foreach (Button button in componentsInChildren)
		{
			button.onClick.AddListener(delegate
			{
				AudioManager.Instance.PlaySFXClip(GameManager.Instance.sfxContainer.GetClip("SFX_ButtonClick"), AudioPriority.Menu, 0f, false);
			});
		}
		if (elementTypeIcon != null)
		{
			elementTypeIcon.sprite = SpriteUtils.Instance.GetGeneralSprite("StrengthElement_" + myCharacterData.elementType.ToString());
		}
		SetAliveState(true);
		SetHealingState(false);
		ShowRequired(false);
	}

	public void UpdateState(ClassType classToShowArrow = ClassType.None)
	{
		// Every marker is first reset to the plain, full-colour look so that the switch below only
		// has to add its own state.
		img_Lock.gameObject.SetActive(value: false);
		lbl_UnlockLevel.gameObject.SetActive(value: false);
		mugshot.color = new Color(1f, 1f, 1f, 1f);
		if (healingGO != null)
		{
			healingGO.SetActive(value: false);
		}
		switch (myCharacterData.charState)
		{
		case RecruitState.Locked:
			Lock();
			break;
		case RecruitState.Unlocked:
		// Unlocked and UnDelivered heroes are dimmed like locked ones but show no padlock or
		// level.
		case RecruitState.UnDelivered:
			Faded();
			break;
		case RecruitState.Recovering:
			SetHealingState(true);
			break;
		case RecruitState.Recruited:
			Unlock();
			break;
		}
		SetPartyState(GameManager.Instance.playerData.GetHeroPartyState(myCharacterData.id));
		// The arrow appears only on heroes whose class equals the argument, which defaults to
		// None.
		if (myCharacterData.classType == classToShowArrow)
		{
			ShowRequired(true);
		}
		else
		{
			ShowRequired(false);
		}
	}

	public void OnDisable()
	{
		DG.Tweening.DOTween.Kill(this, true);
	}

	public void Grow()
	{
		// Each tween starts from the current minimum size, not the resting one, so a Grow that
		// interrupts a Shrink continues from wherever the portrait is. Width and height run as two
		// separate 0.2 s tweens.
		DG.Tweening.DOTween.To(() => layoutElement.minWidth, delegate(float x)
		{
			layoutElement.minWidth = x;
		}, focusedMugshotSize.x, 0.2f).SetTarget(this);
		DG.Tweening.DOTween.To(() => layoutElement.minHeight, delegate(float x)
		{
			layoutElement.minHeight = x;
		}, focusedMugshotSize.y, 0.2f).SetTarget(this);
	}

	public void Shrink()
	{
		DG.Tweening.DOTween.To(() => layoutElement.minWidth, delegate(float x)
		{
			layoutElement.minWidth = x;
		}, defaultMugshotSize.x, 0.2f).SetTarget(this);
		DG.Tweening.DOTween.To(() => layoutElement.minHeight, delegate(float x)
		{
			layoutElement.minHeight = x;
		}, defaultMugshotSize.y, 0.2f).SetTarget(this);
	}

	public void Lock()
	{
		img_Lock.gameObject.SetActive(value: true);
		lbl_UnlockLevel.gameObject.SetActive(value: true);
		// For example, an unlockLvl of 12 shows "Lv 12". The mugshot is drawn at 70% grey and half
		// opacity.
		lbl_UnlockLevel.text = "Lv " + myCharacterData.unlockLvl;
		mugshot.color = new Color(0.7f, 0.7f, 0.7f, 0.5f);
	}

	public void Faded()
	{
		img_Lock.gameObject.SetActive(value: false);
		lbl_UnlockLevel.gameObject.SetActive(value: false);
		mugshot.color = new Color(0.7f, 0.7f, 0.7f, 0.5f);
	}

	public void Unlock()
	{
		img_Lock.gameObject.SetActive(value: false);
		lbl_UnlockLevel.gameObject.SetActive(value: false);
		mugshot.color = new Color(1f, 1f, 1f, 1f);
	}

	public void SetPartyState(HeroPartyState partyState)
	{
		// Any value not listed is treated as not in the party, so both markers are hidden.
		switch (partyState)
		{
		case HeroPartyState.NotInParty:
			RemoveFromParty();
			break;
		case HeroPartyState.PartyMember:
			SetAsPartyMember();
			break;
		case HeroPartyState.PartyLeader:
			SetAsPartyLeader();
			break;
		default:
			RemoveFromParty();
			break;
		}
	}

	public void SetAsPartyLeader()
	{
		partyLeaderGO.SetActive(value: true);
		inPartyGO.SetActive(value: false);
	}

	public void SetAsPartyMember()
	{
		inPartyGO.SetActive(value: true);
		partyLeaderGO.SetActive(value: false);
	}

	public void RemoveFromParty()
	{
		inPartyGO.SetActive(value: false);
		partyLeaderGO.SetActive(value: false);
	}

	public void SetAliveState(bool state)
	{
		// Nothing happens when the portrait has no dead marker assigned, and the same holds for
		// the healing marker below.
		if (!(isDeadGO != null))
		{
			return;
		}
		if (state)
		{
			isDeadGO.SetActive(value: false);
		}
		else
		{
			isDeadGO.SetActive(value: true);
		}
	}

	public void SetHealingState(bool state)
	{
		if (!(healingGO != null))
		{
			return;
		}
		if (state)
		{
			healingGO.SetActive(value: true);
		}
		else
		{
			healingGO.SetActive(value: false);
		}
	}

	public void ShowRequired(bool show)
	{
		if (arrow != null)
		{
			arrow.SetActive(show);
		}
	}
}
