/*
 * Fills a hero stat block with a character's health, damage, range and attack rate, plus its
 * element icon, and a separate setter writes the class title. Passing no character resets every
 * stat label to a placeholder, hides the icon and clears the info button's listeners.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class HeroInfo : MonoBehaviour
{
    /// <summary>
    /// Placeholder written to every stat label when SetCharacterStats is given no character.
    /// </summary>
    private const string DEFAULT_TEXT = "--";

    public TextMeshProUGUI titleHeroClass;
    public TextMeshProUGUI statHeroHealth;
    public TextMeshProUGUI statHeroDamage;
    public TextMeshProUGUI statHeroRange;
    public TextMeshProUGUI statHeroReloadSpeed;
    public Button infoButton;
    public Image elementTypeIcon = null;

    private BaseCharacter __character;

    public void SetCharacterStats(BaseCharacter character)
    {
        __character = character;
        
        // Unity's overloaded bool conversion sends both null and destroyed characters down this
        // branch. The icon is hidden and the info button's listeners are dropped so nothing from
        // the previous hero stays clickable.
        if (!__character)
        {
            statHeroHealth.text = DEFAULT_TEXT;
            statHeroDamage.text = DEFAULT_TEXT;
            statHeroRange.text = DEFAULT_TEXT;
            statHeroReloadSpeed.text = DEFAULT_TEXT;
            if (elementTypeIcon != null)
            {
                elementTypeIcon.gameObject.SetActive(false);
            }
			infoButton.onClick.RemoveAllListeners();

            return;
        }

        statHeroHealth.text = __character.totalHealth.ToString("0");
        statHeroDamage.text = __character.totalAttackDamage.ToString("0");
        // Range and attack rate keep at most one decimal, so 1.5 shows as 1.5 and 3.0 as 3. Health
        // and damage round to whole numbers.
        statHeroRange.text = __character.totalAttackRange.ToString("0.#");
        statHeroReloadSpeed.text = __character.totalAttackFrequency.ToString("0.#") + "/s";
        if (elementTypeIcon != null)
        {
            // The sprite name is StrengthElement_ followed by the element type's string form.
            elementTypeIcon.sprite = SpriteUtils.Instance.GetGeneralSprite("StrengthElement_" + character.myActorData.elementType);
            elementTypeIcon.gameObject.SetActive(true);
        }
    }

    public void SetClassTitle(string pClassTitle)
    {
        titleHeroClass.text = pClassTitle;
    }
}
