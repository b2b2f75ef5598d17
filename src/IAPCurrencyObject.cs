/*
 * Runs one store tile that trades gems or real money for a resource. Initialize stores the product
 * and the owning CurrencyShop, then draws the tile. Products with fillToMaxCap subscribe to the
 * update event for their reward resource, so the tile redraws whenever that stock changes. A Buy
 * press is passed to the shop only when the player is below the storage cap for the reward. The
 * subscription flag keeps event subscription and unsubscription paired across re-initialization
 * and destruction.
 */
using ExtensionMethods;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IAPCurrencyObject : MonoBehaviour
{
	public TextMeshProUGUI textTitle;

	public TextMeshProUGUI textDescription;

	public Image imgResourceType;

	public TextMeshProUGUI textResourceValue;

	public Image imgDealIcon;

	public TextMeshProUGUI textMostPopular;

	public Button buttonBuy;

	public Image imgResourceExchangeType;

	public TextMeshProUGUI textResourceExchangeValue;

	public TextMeshProUGUI textFilledResources;

	public IAPPurchaseData myData;

	private CurrencyShop myCurrencyShop;

	public bool isCapped;

	private bool isSubbedToResourceEvent;

	private string descriptionTemplate;

	public IAPPurchaseData ProductData => myData;

	public void BtnAction_Buy()
	{
		// Reward types other than Gold, Wood, Iron and Elixir are never treated as capped, so they
		// always reach the shop.
		bool flag = false;
		switch (myData.rewardCashType)
		{
		case ResourceType.Gold:
			flag = GameManager.Instance.playerData.IsAtGoldCap;
			break;
		case ResourceType.Wood:
			flag = GameManager.Instance.playerData.IsAtWoodCap;
			break;
		case ResourceType.Iron:
			flag = GameManager.Instance.playerData.IsAtIronCap;
			break;
		case ResourceType.Elixir:
			flag = GameManager.Instance.playerData.IsAtElixirCap;
			break;
		}
		if (flag)
		{
			AlertText.ShowMaxCapacityAlert(myData.rewardCashType);
		}
		else
		{
			myCurrencyShop.BtnAction_IAP_BuyCurrencyItem(myData);
		}
	}

	public void Initialize(IAPPurchaseData pData, CurrencyShop pCurrencyShop)
	{
		// This must run before myData is replaced, because unsubscribing picks the event from the
		// old product's reward type.
		UnsubscribeFromResourceEvents();
		myData = pData;
		myCurrencyShop = pCurrencyShop;
		UpdateUI();
		if (myData.fillToMaxCap)
		{
			switch (myData.rewardCashType)
			{
			case ResourceType.Gold:
				GameEventManager.Instance.Subscribe(GameEventType.SoftCashUpdate, OnResourceUpdate);
				isSubbedToResourceEvent = true;
				break;
			case ResourceType.Wood:
				GameEventManager.Instance.Subscribe(GameEventType.WoodResourceUpdate, OnResourceUpdate);
				isSubbedToResourceEvent = true;
				break;
			case ResourceType.Iron:
				GameEventManager.Instance.Subscribe(GameEventType.IronResourceUpdate, OnResourceUpdate);
				isSubbedToResourceEvent = true;
				break;
			case ResourceType.Elixir:
				GameEventManager.Instance.Subscribe(GameEventType.ElixirResourceUpdate, OnResourceUpdate);
				isSubbedToResourceEvent = true;
				break;
			}
		}
	}

	public void OnResourceUpdate(GameEventData gameEventData)
	{
		UpdateUI();
	}

	private void OnDestroy()
	{
		UnsubscribeFromResourceEvents();
	}

	public void UnsubscribeFromResourceEvents()
	{
		// This is skipped when the event manager is already gone, such as during teardown, or when
		// nothing was subscribed.
		if (!(GameEventManager.Instance != null) || !isSubbedToResourceEvent)
		{
			return;
		}
		switch (myData.rewardCashType)
		{
		case ResourceType.Gold:
			GameEventManager.Instance.Unsubscribe(GameEventType.SoftCashUpdate, OnResourceUpdate);
			isSubbedToResourceEvent = false;
			break;
		case ResourceType.Wood:
			GameEventManager.Instance.Unsubscribe(GameEventType.WoodResourceUpdate, OnResourceUpdate);
			isSubbedToResourceEvent = false;
			break;
		case ResourceType.Iron:
			GameEventManager.Instance.Unsubscribe(GameEventType.IronResourceUpdate, OnResourceUpdate);
			isSubbedToResourceEvent = false;
			break;
		case ResourceType.Elixir:
			GameEventManager.Instance.Unsubscribe(GameEventType.ElixirResourceUpdate, OnResourceUpdate);
			isSubbedToResourceEvent = false;
			break;
		}
	}

	public void UpdateUI()
	{
		textTitle.text = myData.productDisplayName;
		base.gameObject.name = "IAPObject_" + myData.productDisplayName.Replace(" ", string.Empty);
		if (textMostPopular != null)
		{
			textMostPopular.enabled = myData.isMostPopular;
		}
		if (textDescription != null)
		{
			// The label's original text is kept on the first call, so every redraw replaces the
			// placeholder with the current reward type.
			if (descriptionTemplate == null)
			{
				descriptionTemplate = textDescription.text;
			}
			textDescription.text = descriptionTemplate.Replace("[resource_type]", myData.rewardCashType.ToString());
		}
		switch (myData.resourceCostType)
		{
		case ResourceType.Gem:
			imgResourceExchangeType.sprite = SpriteUtils.Instance.GetGeneralSprite("Icon_HardCash");
			// For gem costs the price text comes from GetResourceCostValue, while the Real branch
			// below reads resourceCostValue directly.
			textResourceExchangeValue.text = string.Empty + myData.GetResourceCostValue().ToCurrencyString();
			if (myData.fillToMaxCap)
			{
				// Fill-to-cap products take their art from SpriteUtils by name. Fixed gem
				// exchanges load it from the Resources folder "Sprites/IAPDeals/Exchange/".
				imgDealIcon.sprite = SpriteUtils.Instance.GetSpriteForName(myData.productSpriteName);
			}
			else
			{
				imgDealIcon.sprite = Resources.Load<Sprite>("Sprites/IAPDeals/Exchange/" + myData.productSpriteName);
			}
			if (imgResourceType != null)
			{
				imgResourceType.sprite = SpriteUtils.Instance.GetResourceIcon(myData.rewardCashType);
			}
			break;
		case ResourceType.Real:
		{
			// Real-money prices have no currency icon; instead the text is prefixed with "$".
			imgResourceExchangeType.enabled = false;
			textResourceExchangeValue.text = "$" + myData.resourceCostValue.ToCurrencyString();
			switch (myData.rewardCashType)
			{
			case ResourceType.Gold:
				if (imgResourceType != null)
				{
					imgResourceType.sprite = SpriteUtils.Instance.GetGeneralSprite("Icon_SoftCash");
				}
				imgDealIcon.sprite = Resources.Load<Sprite>("Sprites/IAPDeals/SoftCash/" + myData.productSpriteName);
				break;
			case ResourceType.Gem:
				if (imgResourceType != null)
				{
					imgResourceType.sprite = SpriteUtils.Instance.GetGeneralSprite("Icon_HardCash");
				}
				imgDealIcon.sprite = Resources.Load<Sprite>("Sprites/IAPDeals/HardCash/" + myData.productSpriteName);
				break;
			}
			break;
		}
		}
		if (textResourceValue != null)
		{
			textResourceValue.text = myData.GetRewardCashValue().ToCurrencyString();
		}
		// An infinite cost hides the whole tile, but the rest of the method still updates its
		// contents.
		if (float.IsInfinity(myData.GetResourceCostValue()))
		{
			base.gameObject.SetActive(value: false);
		}
		// A reward of zero or less hides the price, shows the filled-resources label and tints the
		// button with its disabled colour. It then returns before the enabled look below is
		// restored.
		if (myData.GetRewardCashValue() <= 0f)
		{
			imgResourceExchangeType.enabled = false;
			textResourceExchangeValue.enabled = false;
			if (textFilledResources != null)
			{
				textFilledResources.gameObject.SetActive(value: true);
			}
			buttonBuy.image.color = buttonBuy.colors.disabledColor;
			return;
		}
		// The exchange icon is turned back on only for non-real costs, keeping it hidden for "$"
		// prices.
		if (myData.resourceCostType != ResourceType.Real)
		{
			imgResourceExchangeType.enabled = true;
		}
		textResourceExchangeValue.enabled = true;
		if (textFilledResources != null)
		{
			textFilledResources.gameObject.SetActive(value: false);
		}
		buttonBuy.image.color = Color.white;
	}
}
