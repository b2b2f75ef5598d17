/*
 * Fills an enemy info popup from a CharacterData: name, description, the core stats, the element
 * icon, the mugshot and the six defence percentages. Sprites are looked up by names built from the
 * element type and the internal name. SetCharacter takes a character instance, moves it onto the
 * popup's layer and hides its health bar.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIEnemyInfoPopupInterface : Panel
{

    #region Inspector variables
    public TextMeshProUGUI lblCharName;
    public TextMeshProUGUI textDescription;

    public TextMeshProUGUI lblHealthValue;
    public TextMeshProUGUI lblDamageValue;
    public TextMeshProUGUI textRangeValue;
    public TextMeshProUGUI textSpeedValue;
    public TextMeshProUGUI textManaRegenValue;
    public Image icoElementType;

    public TextMeshProUGUI lblPhysicalDefVal;
    public TextMeshProUGUI lblPoisonDefVal;
    public TextMeshProUGUI lblFireDefVal;
    public TextMeshProUGUI lblIceDefVal;
    public TextMeshProUGUI lblWhiteDefVal;
    public TextMeshProUGUI lblBlackDefVal;

    public static Vector3 CHAR_SPAWN_SIZE = new Vector3(0.6f, 0.6f, 0.6f);

    public Transform charSpawnPoint;
    public Image objectMugshot;
    #endregion

    #region Private variables

    private BaseCharacter currentEnemy;
    private CharacterData characterData;
    #endregion

    public void Initialize(CharacterData pCharData)
    {
        characterData = pCharData;

        lblCharName.text = string.Empty + pCharData.displayName;
        textDescription.text = string.Empty + pCharData.description;

        // "0" rounds to a whole number (120.6 shows "121"); "0.#" keeps at most one decimal and
        // drops a trailing zero (2.0 shows "2", 1.5 shows "1.5").
        lblHealthValue.text = string.Empty + pCharData.health.ToString("0");
        lblDamageValue.text = string.Empty + pCharData.baseDamage.ToString("0");
        textRangeValue.text = string.Empty + pCharData.baseAttackRange.ToString("0.#");
        textSpeedValue.text = string.Empty + pCharData.baseAttackSpeed.ToString("0.#") + "s";
        textManaRegenValue.text = string.Empty + pCharData.manaRegen.ToString("0.#") + "/s";
        icoElementType.sprite = Singleton<SpriteUtils>.Instance.GetGeneralSprite("StrengthElement_" + pCharData.elementType.ToString());

        objectMugshot.sprite =
            Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_Enemy_" + pCharData.internalName);

        UpdateDefenses();
    }


    /// <summary>
    /// Reads the CharacterData stored by Initialize, so Initialize must run first.
    /// </summary>
    public void UpdateDefenses()
    {
        // Defenses
        lblPhysicalDefVal.text = characterData.physicalDefence.ToString() + "%";
        lblPoisonDefVal.text = characterData.poisonDefence.ToString() + "%";
        lblFireDefVal.text = characterData.fireDefence.ToString() + "%";
        lblIceDefVal.text = characterData.iceDefence.ToString() + "%";
        lblWhiteDefVal.text = characterData.lightDefence.ToString() + "%";
        lblBlackDefVal.text = characterData.shadowDefence.ToString() + "%";
    }
    
    public void SetCharacter(BaseCharacter pCharacter)
    {
        // Unity's overloaded equality makes a destroyed panel compare equal to null; in that case
        // the given character is destroyed instead of being attached.
        if (this == null)
        {
            Destroy(pCharacter.gameObject);
            return;
        }

        // pCharacter must be an EnemyCharacter, because the cast result is used below without a
        // null check.
        EnemyCharacter curEnemyCharacter = pCharacter as EnemyCharacter;

        GameManager.SetLayerRecursively(pCharacter.gameObject, gameObject.layer);

        currentEnemy = pCharacter;
        curEnemyCharacter.healthBarSlider.gameObject.SetActive(false);
    }
}
