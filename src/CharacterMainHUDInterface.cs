/*
 * Shows the player's energy, hard and soft cash, wood, iron and elixir, and the caps of the last
 * four, on the main HUD. Show reads every value from GameManager's playerData and pushes it
 * through write-only properties. Each property stops any running text tween on its label and then
 * animates the new text in over half a second, scrambling the numerals. Show hides the resources
 * and the timer panel; callers turn them back on with ShowResources and ShowTime, and update
 * energy through SetEnergy and SetEnergyTimer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using ExtensionMethods;

using Holoville.HOTween;

public class CharacterMainHUDInterface : Panel
{
	/// <summary>
	/// Takes the raw int and formats it with ToCurrencyString, whereas the other value setters
	/// expect text that is already formatted.
	/// </summary>
	public int HardCash
	{
		// Killing the label's tween first stops an earlier DOText from finishing on top of the new
		// value when values change quickly.
		set{ DOTween.Kill(lblHardCashValue);
				lblHardCashValue.DOText(value.ToCurrencyString(), 0.5f, true, ScrambleMode.Numerals);
		}
	}

	public string SoftCash
	{
		set{ DOTween.Kill(lblSoftCashValue);
				lblSoftCashValue.DOText(value,0.5f, true, ScrambleMode.Numerals);
		}
	}

	public string Wood
	{
		set{ DOTween.Kill(lblWoodValue);
				lblWoodValue.DOText(value, 0.5f, true, ScrambleMode.Numerals);
		}
	}

	public string Iron
	{
		set{ DOTween.Kill(lblIronValue);
				lblIronValue.DOText(value, 0.5f, true, ScrambleMode.Numerals);
		}
	}

	public string Elixir
	{
		set{ DOTween.Kill(lblElixirValue);
				lblElixirValue.DOText(value, 0.5f, true, ScrambleMode.Numerals);
		}
	}

	/// <summary>
	/// The cap setters put "max: " in front of the value before animating it.
	/// </summary>
	public string SoftCashCap
	{
		set{ DOTween.Kill(lblSoftCashCap);
				lblSoftCashCap.DOText("max: " + value, 0.5f, true, ScrambleMode.Numerals);
		}
	}

	public string WoodCap
	{
		set{ DOTween.Kill(lblWoodCap);
				lblWoodCap.DOText("max: " + value, 0.5f, true, ScrambleMode.Numerals);
		}
	}

	public string IronCap
	{
		set{ DOTween.Kill(lblIronCap);
				lblIronCap.DOText("max: " + value, 0.5f, true, ScrambleMode.Numerals);
		}
	}

	public string ElixirCap
	{
		set{ DOTween.Kill(lblElixirCap);
				lblElixirCap.DOText("max: " + value, 0.5f, true, ScrambleMode.Numerals);
		}
	}

	public UnityEngine.UI.Text lblEnergyValue;
	public UnityEngine.UI.Text lblEnergyTimer;
	public UnityEngine.UI.Text lblNextEnergyText;
	public UnityEngine.UI.Text lblHardCashValue;
	public UnityEngine.UI.Text lblSoftCashValue;
	public UnityEngine.UI.Text lblWoodValue;
	public UnityEngine.UI.Text lblIronValue;
	public UnityEngine.UI.Text lblElixirValue;
	public UnityEngine.UI.Text lblSoftCashCap;
	public UnityEngine.UI.Text lblWoodCap;
	public UnityEngine.UI.Text lblIronCap;
	public UnityEngine.UI.Text lblElixirCap;

	public UnityEngine.UI.Image icoSoftCash;
	public UnityEngine.UI.Image icoHardCash;
	public UnityEngine.UI.Image icoWood;
	public UnityEngine.UI.Image icoIron;
	public UnityEngine.UI.Image icoElixir;

	public GameObject energyValueParent;
	public GameObject energyBarCenter;
	public UnityEngine.UI.Slider sldrEnergyBar;

	public GameObject resourcesGO;
	public GameObject timeGO;
	public UnityEngine.UI.Text textTimeValue;




	public void BtnAction_AddEnergy()
	{
			Singleton<MenuManager>.Instance.DisplayIAPWin_Energy();
	}


	public override void Show(bool pImmediate, int pLayer)
	{
		base.Show(pImmediate, pLayer);
		
		SetEnergy(Singleton<GameManager>.Instance.playerData.PlayerEnergy, PlayerData.MAX_ENERGY, 0);
		HardCash =  Singleton<GameManager>.Instance.playerData.HardCash;
		SoftCash = Singleton<GameManager>.Instance.playerData.SoftCash.ToCurrencyString();
		Wood = Singleton<GameManager>.Instance.playerData.Wood.ToCurrencyString();
		Iron = Singleton<GameManager>.Instance.playerData.Iron.ToCurrencyString();
		Elixir = Singleton<GameManager>.Instance.playerData.Elixir.ToCurrencyString();
		SoftCashCap = Singleton<GameManager>.Instance.playerData.SoftCashCap.ToCurrencyString();
		WoodCap = Singleton<GameManager>.Instance.playerData.WoodCap.ToCurrencyString();
		IronCap = Singleton<GameManager>.Instance.playerData.IronCap.ToCurrencyString();
		ElixirCap = Singleton<GameManager>.Instance.playerData.ElixirCap.ToCurrencyString();

		ShowResources(false);
		ShowTime(false);
	}

	public void ShowResources(bool pShowResources)
	{
			resourcesGO.SetActive(pShowResources);
	}

	public void ShowTime(bool pShowTime)
	{
			if(timeGO != null)
			{
					// The timer shows only when ValidationTime is positive and the caller asks for
					// it; the ticks become a DateTime so they can be formatted as minutes and
					// seconds, e.g. 95 s shows as 01:35, and any whole hours are not shown.
					if(Singleton<GameManager>.Instance.playerData.ValidationTime.TotalSeconds > 0 && pShowTime)
					{
							timeGO.SetActive(true);
							textTimeValue.text = new DateTime(Singleton<GameManager>.Instance.playerData.ValidationTime.Ticks).ToString("mm':'ss");
					}
					else
					{
							timeGO.SetActive(false);
					}
			}
	}


	public void SetEnergy(int pCurEnergy, int pMaxEnergy, int pEnergyOffset)
	{
		lblEnergyValue.text = pCurEnergy.ToString() + "/" + pMaxEnergy.ToString();

		float progress = (float)pCurEnergy / pMaxEnergy;
		
		// The slider is given the raw energy count rather than a fraction, so its range is in
		// energy units.
		sldrEnergyBar.value = pCurEnergy;
		
		// Only at exactly full energy are the refill timer and its caption hidden; any other
		// value, including one above the maximum, shows them.
		if(pCurEnergy == pMaxEnergy)
		{
			lblEnergyTimer.gameObject.SetActive(false);
			lblNextEnergyText.gameObject.SetActive(false);
		}
		else
		{
			lblEnergyTimer.gameObject.SetActive(true);
			lblNextEnergyText.gameObject.SetActive(true);
		}
	}
	
	public void SetEnergyTimer(string pTimeRemaining)
	{
		lblEnergyTimer.text = pTimeRemaining;
	}
}
