using UnityEngine;
using UnityEngine.UI;

/// <summary>A hero unlocked by a round or a city: its mugshot (the hero twin of RoundWinUnlock).</summary>
public class RoundWinHeroUnlock : MonoBehaviour
{
	public CharacterData myCharacterData;

	public Image heroIcon;

	public void Initialize(CharacterData pCharacterData)
	{
		myCharacterData = pCharacterData;

		heroIcon.sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_" + myCharacterData.internalName.Replace(" ", string.Empty));
	}
}
