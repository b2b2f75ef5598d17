using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class WeaponStats : MonoBehaviour
{
    public GameObject statHP;           // The game objects that display our weapon's hp
    public GameObject statHPBonus;      // The game objects that display our weapon's bonus hp
    public GameObject statSpeed;        // The game objects that display our weapon's speed
    public GameObject statDamage;       // The game objects that display our weapon's damage
    public GameObject statRange;        // The game objects that display our weapon's range
    public GameObject statCrit;         // The game objects that display our weapon's crit      

    public TextMeshProUGUI textTitle;       // The text box title
    public TextMeshProUGUI textHP;          // The text box for the hp
    public TextMeshProUGUI textHPBonus;     // The text box for the hp bonus
    public TextMeshProUGUI textSpeed;       // The text box for the speed
    public TextMeshProUGUI textDamage;      // The text box for the damage
    public TextMeshProUGUI textRange;       // The text box for the range
    public TextMeshProUGUI textCrit;        // The text box for the crit

    public Image SkillImage;        // The skill image object

    
    /// <summary>
    /// Update all the value fields using an equiptype and our character data
    /// </summary>
    public void UpdateStats(EquipableItemType storeType, PlayerCharacter character)
    {
        SkillData skill = null;
        // grab the skill info
        switch (storeType)
        {
            case EquipableItemType.Head:
                skill = character.SkillData3.ReturnCopy();
                skill.AddEquipmentBonusStats(character.equips[1].equipData);
                break;
            case EquipableItemType.Top:
                skill = character.SkillData2.ReturnCopy();
                skill.AddEquipmentBonusStats(character.equips[2].equipData);
                break;
            case EquipableItemType.Bottom:
                skill = character.SkillData1.ReturnCopy();
                skill.AddEquipmentBonusStats(character.equips[3].equipData);
                break;
        }

        switch (storeType)
        {
            case EquipableItemType.Head:
            case EquipableItemType.Top:
            case EquipableItemType.Bottom:

                statHP.SetActive(false);
                statHPBonus.SetActive(true);
                statDamage.SetActive(true);
                statRange.SetActive(true);
                statSpeed.SetActive(true);
                statCrit.SetActive(true);
                textHPBonus.text = "+" + skill.healthBonus.ToString("0.");
                textDamage.text = skill.totalDamage.TotalDamage.ToString("0.");
                textRange.text = skill.range.ToString("0.#");
                textSpeed.text = skill.speed.ToString("0.#");
                textCrit.text = skill.totalCritChance.ToString("0.#") + "%";
                break;
            // no skill data bonuses to weapon or pet
            case EquipableItemType.Weapon:
            case EquipableItemType.Pet:
                statHP.SetActive(true);
                statHPBonus.SetActive(false);
                statDamage.SetActive(true);
                statRange.SetActive(true);
                statSpeed.SetActive(true);
                statCrit.SetActive(false);
                textHP.text = character.totalHealth.ToString("0.");
                textDamage.text = character.totalAttackDamage.ToString("0.");
                textRange.text = character.totalAttackRange.ToString("0.#");
                textSpeed.text = character.totalAttackFrequency.ToString("0.#") + "/s";
                textCrit.text = character.totalAttackCritChance.ToString("0.#");
                break;
        }

        switch (storeType)
        {
            //Sets part name depending on type. Skill images is set
            case EquipableItemType.Head:
                textTitle.text = character.SkillData3.displayName;
                SkillImage.enabled = true;
                SkillImage.sprite = SpriteUtils.Instance.GetSkillSprite(character.SkillData3.fileName);
                break;
            case EquipableItemType.Top:
                textTitle.text = character.SkillData2.displayName;
                SkillImage.enabled = true;
                SkillImage.sprite = SpriteUtils.Instance.GetSkillSprite(character.SkillData2.fileName);
                break;
            case EquipableItemType.Bottom:
                textTitle.text = character.SkillData1.displayName;
                SkillImage.enabled = true;
                SkillImage.sprite = SpriteUtils.Instance.GetSkillSprite(character.SkillData1.fileName);
                break;
            case EquipableItemType.Weapon:
            case EquipableItemType.Pet:
                textTitle.text = "Hero";
                SkillImage.enabled = false;
                break;
        }

    }
}
