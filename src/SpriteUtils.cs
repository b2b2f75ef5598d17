using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sprite look-ups over the SpriteContainer's lists: each finds the sprite of the given name in
/// the list of its kind. IsInitialized once the SpriteContainer has been found.
/// </summary>
public class SpriteUtils : Singleton<SpriteUtils>
{
	private SpriteContainer _container;

	public bool IsInitialized
	{
		get
		{
			if (_container == null)
				_container = FindObjectOfType<SpriteContainer>();
			return _container != null;
		}
	}

	private static Sprite Find(List<Sprite> pList, string pName)
	{
		if (pList == null || pName == null) return null;
		return pList.Find(s => s != null && string.Equals(s.name, pName, StringComparison.OrdinalIgnoreCase));
	}

	private Sprite Find(string pName, params List<Sprite>[] pLists)
	{
		if (!IsInitialized) return null;
		foreach (List<Sprite> list in pLists)
		{
			Sprite sprite = Find(list, pName);
			if (sprite != null) return sprite;
		}
		return null;
	}

	public Sprite GetGeneralSprite(string pName) { return IsInitialized ? Find(pName, _container.iconSprites) : null; }

	public Sprite GetMugshotSprite(string pName) { return IsInitialized ? Find(pName, _container.mugshots) : null; }

	public Sprite GetSkillSprite(string pFileName) { return IsInitialized ? Find(pFileName, _container.skillSprites) : null; }

	public Sprite GetBadgeSprite(string pSpriteName) { return IsInitialized ? Find(pSpriteName, _container.badgeSprites) : null; }

	/// <summary>Equipment and pets by internal name, from the shop lists first, then from any list.</summary>
	public Sprite GetInventorySprite(string pInternalName)
	{
		if (!IsInitialized) return null;
		SpriteContainer c = _container;
		return Find(pInternalName, c.monaShopItems, c.cliidennShopItems, c.derekShopItems, c.godivaShopItems,
			c.durandusShopItems, c.oweynShopItems, c.shelbiShopItems, c.petShopItems) ?? GetSpriteForName(pInternalName);
	}

	/// <summary>The castle object's picture, from the list of its actor type.</summary>
	public Sprite GetMapEditorSprite(ActorData pData)
	{
		if (!IsInitialized || pData == null) return null;
		switch (pData.actorType)
		{
			case ActorType.Defense:
			case ActorType.Trap: return Find(pData.internalName, _container.defensesMugshots);
			case ActorType.RevGen: return Find(pData.internalName, _container.revGenMugshots);
			case ActorType.Room:
			case ActorType.CastleHeart: return Find(pData.internalName, _container.roomTypeMughsots);
			case ActorType.Decor: return Find(pData.internalName, _container.decorItems);
			case ActorType.Monster: return GetMugshotSprite("Mugshot_Enemy_" + pData.internalName);
			default: return GetMugshotSprite("Mugshot_" + pData.internalName.Replace(" ", string.Empty));
		}
	}

	/// <summary>Any sprite of that name, whatever its list.</summary>
	public Sprite GetSpriteForName(string pName)
	{
		if (!IsInitialized) return null;
		SpriteContainer c = _container;
		return Find(pName, c.iconSprites, c.mugshots, c.skillSprites, c.badgeSprites, c.defensesMugshots, c.revGenMugshots,
			c.roomTypeMughsots, c.roomSkinMugshots, c.decorItems, c.bonusSpinIslandSprites, c.monaShopItems, c.cliidennShopItems,
			c.derekShopItems, c.godivaShopItems, c.durandusShopItems, c.oweynShopItems, c.shelbiShopItems, c.petShopItems);
	}

	/// <summary>The resource's icon: gold and gems are the soft and hard cash icons.</summary>
	public Sprite GetResourceIcon(ResourceType pType)
	{
		string name = pType == ResourceType.Gold ? "SoftCash" : pType == ResourceType.Gem ? "HardCash" : pType.ToString();
		return GetGeneralSprite("Icon_" + name);
	}
}
