/*
 * Shows a prize popup. Initialize builds a cash type to sprite map from the inspector pairs and
 * picks a random title. SetPrize shows the icon and amount, and ClaimPrize only pops the screen. A
 * particle effect plays at the amount label once the screen has appeared.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ClaimPrizeInterace : Panel
{
	public TextMeshProUGUI title;

	public Button buttonClaim;

	public Image imageCurrency;

	public TextMeshProUGUI currencyAmount;

	private Dictionary<CashType, Sprite> _spritesByCashType;

	private CashType _prizeType;

	private int _prizeAmount;

	public List<CashTypeImageAssociation> cashTypeSprites = new List<CashTypeImageAssociation>();

	public List<string> winStrings = new List<string>
	{
		"You win!",
		"You win!",
		"You win!",
		"You win!",
		"You win!",
		"You win!",
		"You win!",
		"You win!",
		"You win!"
	};

	private void Start()
	{
	}

	public override void Initialize()
	{
		base.Initialize();
		_spritesByCashType = new Dictionary<CashType, Sprite>();
		foreach (CashTypeImageAssociation cashTypeSprite in cashTypeSprites)
		{
			// If a cash type appears twice in the list, the later sprite wins.
			_spritesByCashType[cashTypeSprite.type] = cashTypeSprite.sprite;
		}
		if (winStrings.Count > 0)
		{
			// The integer overload excludes the max, so the index runs from 0 to Count − 1.
			int index = Random.Range(0, winStrings.Count);
			title.text = winStrings[index];
		}
	}

	public void ClaimPrize()
	{
		PopScreen();
	}

	public void SetPrize(CashType prizeType, int prizeAmount)
	{
		// Needs Initialize to have built the map first. A type missing from `cashTypeSprites`
		// throws KeyNotFoundException.
		imageCurrency.sprite = _spritesByCashType[prizeType];
		currencyAmount.text = prizeAmount.ToString();
		_prizeType = prizeType;
		_prizeAmount = prizeAmount;
	}

	public override IEnumerator ScreenDidAppear()
	{
		yield return StartCoroutine(base.ScreenDidAppear());
		// Maps the label's position to screen space through the UI camera, then back to world
		// space through the image effect camera, so the particles land over the label.
		Vector3 worldPos = Utilities.CameraManager.Instance.uiCamera.WorldToScreenPoint(currencyAmount.transform.position);
		Vector3 screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);
		Singleton<ParticleManager>.Instance.LoadParticleFromResources("Particles_StartMastery_Small", screenPos, LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT), 0f);
	}
}
