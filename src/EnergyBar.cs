/*
 * Shows the player's energy as "current/max" text and a non-interactive slider. It reads the
 * values at Start and again on each EnergyUpdate game event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EnergyBar : MonoBehaviour
{
	public Text text;

	public Slider slider;

	public int energyAmount;

	/// <summary>
	/// Start overwrites this with PlayerData.MAX_ENERGY.
	/// </summary>
	public int maxEnergyAmount = 1;

	private void Start()
	{
		this.slider.interactable = false;
		this.energyAmount = Singleton<GameManager>.Instance.playerData.PlayerEnergy;
		this.maxEnergyAmount = PlayerData.MAX_ENERGY;
		Singleton<GameEventManager>.Instance.Subscribe(GameEventType.EnergyUpdate, new GameEventManager.OnGameEvent(this.OnEnergyChange));
		this.UpdateUI();
	}

	private void OnDestroy()
	{
		// Skips unsubscribing when the GameManager instance is gone, although the call below goes
		// to GameEventManager.
		if (Singleton<GameManager>.Instance == null)
		{
			return;
		}
		// Balances the subscription made in Start, using the same event type and handler method.
		Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.EnergyUpdate, new GameEventManager.OnGameEvent(this.OnEnergyChange));
	}

	public void OnEnergyChange(GameEventData gameEventData)
	{
		this.energyAmount = Singleton<GameManager>.Instance.playerData.PlayerEnergy;
		this.maxEnergyAmount = PlayerData.MAX_ENERGY;
		this.UpdateUI();
	}

	private void UpdateUI()
	{
		this.text.text = this.energyAmount.ToString() + "/" + this.maxEnergyAmount.ToString();
		this.slider.minValue = 0f;
		this.slider.maxValue = (float)this.maxEnergyAmount;
		this.slider.value = (float)this.energyAmount;
	}
}
