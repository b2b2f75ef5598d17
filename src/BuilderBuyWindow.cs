/*
 * Offers one more builder for hard currency, with a gesturing narrator.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuilderBuyWindow : Panel
{
	public TextMeshProUGUI currentMaxText;
	public TextMeshProUGUI costText;
	public Button buyButton;
	public NarrativeModelControl narAnimControl;

	private int builderCost;

	public override void Initialize()
	{
		base.Initialize();

		int builderNum = Singleton<GameManager>.Instance.playerData.BuilderCount;
		// The next builder's price is indexed by the current count, so a player with 2 builders
		// pays BUILDER_GEM_COSTS[2]; past the end of the table the price is 0.
		if(builderNum < MapEditorInterface.BUILDER_GEM_COSTS.Length)
		{
			builderCost = MapEditorInterface.BUILDER_GEM_COSTS[builderNum];
		}
		else
		{
			builderCost = 0;
		}

		currentMaxText.text = "Current Max: " + Singleton<GameManager>.Instance.playerData.BuilderCount.ToString();
		costText.text = builderCost.ToString();
		narAnimControl.Initialize ();
		narAnimControl.PlayAnimation ("Gesture");
		if (!Singleton<MenuManager>.Instance.IsCharPreviewStageShowing)
		{
			Singleton<MenuManager>.Instance.LoadHeroPreviewStage(false);
		}
	}

	public void BtnAction_BuyBuilder()
	{
		string analyticsId = "BuilderCountIncreaseTo" + (Singleton<GameManager>.Instance.playerData.BuilderCount + 1).ToString();
		// Only a successful spend continues. The button is disabled and the server is sent the
		// count from before the increase. The local count then rises by one but never above
		// MaxBuyableBuilders.
		if (Singleton<GameManager>.Instance.SpendHardCash(builderCost, true, analyticsId))
		{
			buyButton.interactable = false;
			PHPConnectManager.Instance.SendRequest_PurchaseBuilder(Singleton<GameManager>.Instance.playerData.PlayerID, 1, Singleton<GameManager>.Instance.playerData.BuilderCount);
			Singleton<GameManager>.Instance.playerData.BuilderCount = Mathf.Min(Singleton<GameManager>.Instance.playerData.BuilderCount + 1, MapEditorInterface.MaxBuyableBuilders);
			PopScreen();
		}
	}

}
