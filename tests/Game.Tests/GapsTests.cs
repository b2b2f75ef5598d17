using System.Collections.Generic;
using System.IO;
using ExtensionMethods;
using UnityEngine;
using Xunit;

// The rules of the restored own helpers that jobs rest on: the name filter, the option toggles,
// currency text, double clicks and the sprite look-ups.
public class GapsTests
{
	[Fact]
	public void SwearWordFilterFlagsAndMasksListedWordsInANameWhateverTheirCase()
	{
		// The shipped word list (the server delivers the same file): a listed word without a replacement is starred out.
		string name = "xxSwearWordxx";
		Assert.True(SwearWordsFilter.CheckForSwearWords(ref name));
		Assert.Equal("xx*********xx", name);

		string clean = "SirLancelot";
		Assert.False(SwearWordsFilter.CheckForSwearWords(ref clean));
		Assert.Equal("SirLancelot", clean);
	}

	[Fact]
	public void PreferencesStartOnToggleOneAtATimeRaiseTheEventAndLiveInPlayerPrefs()
	{
		PlayerPrefs.DeleteAll();
		int raised = 0;
		System.Action onChange = () => raised++;
		GamePreferences.OnPreferencesChange += onChange;
		try
		{
			Assert.True(GamePreferences.IsPreferanceEnabled(GamePreference.Music));
			GamePreferences.TogglePreferance(GamePreference.Music);
			Assert.Equal(1, raised);
			Assert.False(GamePreferences.Instance.GetBool(GamePreference.Music));
			Assert.True(GamePreferences.IsPreferanceEnabled(GamePreference.Sound));

			GamePreferences.TogglePreferance(GamePreference.Music);
			GamePreferences.TogglePreferance(GamePreference.Vibration);
			Assert.True(GamePreferences.IsPreferanceEnabled(GamePreference.Music));
			Assert.False(GamePreferences.IsPreferanceEnabled(GamePreference.Vibration));

			// A new device's reset of PlayerPrefs brings every preference back on.
			PlayerPrefs.DeleteAll();
			Assert.True(GamePreferences.IsPreferanceEnabled(GamePreference.Vibration));
		}
		finally
		{
			GamePreferences.OnPreferencesChange -= onChange;
		}
	}

	[Fact]
	public void CurrencyTextGroupsThousandsAndKeepsPriceCents()
	{
		Assert.Equal("1,234,567", 1234567.ToCurrencyString());
		Assert.Equal("0", 0.ToCurrencyString());
		Assert.Equal("-1,500", (-1500).ToCurrencyString());
		Assert.Equal("4.99", 4.99f.ToCurrencyString());
		Assert.Equal("1,200", 1200f.ToCurrencyString());
	}

	[Fact]
	public void DoubleClickIsASecondClickSoonAfterTheFirstAndNotAThird()
	{
		EngineLoop.Reset();
		EngineLoop.Frame();
		Assert.False(InputUtils.DoubleClick());
		EngineLoop.Frame();
		Assert.True(InputUtils.DoubleClick());
		Assert.True(InputUtils.DoubleClick()); // asked again in the same frame
		EngineLoop.Frame();
		Assert.False(InputUtils.DoubleClick());
		for (int i = 0; i < 100; i++) EngineLoop.Frame();
		Assert.False(InputUtils.DoubleClick());
	}

	static Sprite NamedSprite(string pName)
	{
		Sprite sprite = Sprite.Create(null, new Rect(), Vector2.zero);
		sprite.name = pName;
		return sprite;
	}

	[Fact]
	public void SpriteLookUpsWaitForTheContainerAndSearchTheListOfTheirKind()
	{
		EngineLoop.Reset();
		SpriteUtils utils = new GameObject("SpriteUtils").AddComponent<SpriteUtils>();
		Assert.False(utils.IsInitialized);

		SpriteContainer container = new GameObject("SpriteContainer").AddComponent<SpriteContainer>();
		Sprite softCash = NamedSprite("Icon_SoftCash"), wood = NamedSprite("Icon_Wood"), enemy = NamedSprite("Mugshot_Enemy_Goblin");
		Sprite tower = NamedSprite("ArrowTower"), skin = NamedSprite("Skin_Stone");
		container.iconSprites = new List<Sprite> { softCash, wood };
		container.mugshots = new List<Sprite> { enemy };
		container.defensesMugshots = new List<Sprite> { tower };
		container.roomSkinMugshots = new List<Sprite> { skin };
		Assert.True(utils.IsInitialized);

		Assert.Same(softCash, utils.GetResourceIcon(ResourceType.Gold));
		Assert.Same(wood, utils.GetResourceIcon(ResourceType.Wood));
		Assert.Same(tower, utils.GetMapEditorSprite(new ActorData { actorType = ActorType.Defense, internalName = "ArrowTower" }));
		Assert.Same(enemy, utils.GetMapEditorSprite(new ActorData { actorType = ActorType.Monster, internalName = "Goblin" }));
		Assert.Same(skin, utils.GetSpriteForName("Skin_Stone"));
		Assert.Null(utils.GetGeneralSprite("Skin_Stone"));
	}
}
