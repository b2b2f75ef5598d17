/*
 * Fills a pet's info panel with its stat bonuses and resistances, and, when a second pet is given,
 * a signed difference next to each stat. Both Initialize overloads end in the three-argument one,
 * which runs the base equipment setup, formats the thirteen stats into their labels, then sends
 * each difference to SetChangedTextValue. That helper writes, colours and shows a change label
 * when its difference is nonzero and hides it otherwise. Without a comparison pet, every change
 * label gets a difference of zero and is hidden.
 */
using UnityEngine;

public class PetInfoWindow : EquipmentInfoWindow
{
    public TMPro.TextMeshProUGUI hp;
    public TMPro.TextMeshProUGUI hpRegen;
    public TMPro.TextMeshProUGUI damage;
    public TMPro.TextMeshProUGUI mana;
    public TMPro.TextMeshProUGUI manaRegen;
    public TMPro.TextMeshProUGUI attackSpeed;
    public TMPro.TextMeshProUGUI moveSpeed;

    public TMPro.TextMeshProUGUI physicalResist;
    public TMPro.TextMeshProUGUI poisonResist;
    public TMPro.TextMeshProUGUI fireResist;
    public TMPro.TextMeshProUGUI iceResist;
    public TMPro.TextMeshProUGUI lightResist;
    public TMPro.TextMeshProUGUI shadowResist;

    public TMPro.TextMeshProUGUI hpChange;
    public TMPro.TextMeshProUGUI hpRegenChange;
    public TMPro.TextMeshProUGUI damageChange;
    public TMPro.TextMeshProUGUI manaChange;
    public TMPro.TextMeshProUGUI manaRegenChange;
    public TMPro.TextMeshProUGUI attackSpeedChange;
    public TMPro.TextMeshProUGUI moveSpeedChange;

    public TMPro.TextMeshProUGUI physicalResistChange;
    public TMPro.TextMeshProUGUI poisonResistChange;
    public TMPro.TextMeshProUGUI fireResistChange;
    public TMPro.TextMeshProUGUI iceResistChange;
    public TMPro.TextMeshProUGUI lightResistChange;
    public TMPro.TextMeshProUGUI shadowResistChange;

    /// <summary>
    /// Both of these are set by the cast in Initialize; comparePet stays null when there is nothing
    /// to compare against.
    /// </summary>
    protected PetData myPetData;
    protected PetData comparePet;
    protected SkillData mySkillData;

    /// <summary>
    /// Static colours shared by every instance: green marks a better stat and red a worse one, as
    /// chosen in SetChangedTextValue.
    /// </summary>
    private static Color COLOR_POSITIVE_CHANGE = new Color(0f, 1f, .24f); // Green
    private static Color COLOR_NEGATIVE_CHANGE = new Color(1, 0f, 0f); // Red

    /// <summary>
    /// Entry point from the base class; forwards with no comparison item, so all change labels end
    /// up hidden.
    /// </summary>
    public override void Initialize(BaseEquipmentData pEquipData, SkillData pSkillData) {
        Initialize(pEquipData, pSkillData, null);
    }

    /// <summary>
    /// pEquipData must be a PetData: otherwise the cast yields null and the first stat read below
    /// throws.
    /// </summary>
    public void Initialize(BaseEquipmentData pEquipData, SkillData pSkillData, BaseEquipmentData pCompareEquipData) {
        base.Initialize(pEquipData, pSkillData);

        myPetData = pEquipData as PetData;
        comparePet = pCompareEquipData as PetData;
        mySkillData = pSkillData;

        // The "0;-0" format rounds to whole numbers with a minus only for negatives, so a bonus of
        // 12.6 shows as "13".
        hp.text = myPetData.healthBonus.ToString("0;-0");
        // "0.#" keeps at most one decimal and drops a trailing zero, so 3 shows as "3/s" and 0.5
        // as "0.5/s".
        hpRegen.text = myPetData.healthRegenBonus.ToString("0.#;-0.#") + "/s";
        damage.text = myPetData.attackDamageBonus.ToString("0;-0");
        attackSpeed.text = myPetData.AttackSpeedBonusPercentage.ToString() + "%";
        mana.text = myPetData.manaBonus.ToString("0;-0");
        manaRegen.text = myPetData.manaRegenBonus.ToString("0.#;-0.#") + "/s";
        moveSpeed.text = myPetData.movementSpeedBonus.ToString("0.#;-0.#");

        physicalResist.text = myPetData.physicalDef.ToString("0;-0");
        poisonResist.text = myPetData.poisonDef.ToString("0;-0");
        fireResist.text = myPetData.fireDef.ToString("0;-0");
        iceResist.text = myPetData.iceDef.ToString("0;-0");
        lightResist.text = myPetData.lightDef.ToString("0;-0");
        shadowResist.text = myPetData.shadowDef.ToString("0;-0");

        // HIDE STAT DIFFERENCE IF WE WONT USE 
        hpChange.text = string.Empty;
        hpRegenChange.text = string.Empty;
        attackSpeedChange.text = string.Empty;
        damageChange.text = string.Empty;
        manaChange.text = string.Empty;
        manaRegenChange.text = string.Empty;
        moveSpeedChange.text = string.Empty;

        physicalResistChange.text = string.Empty;
        poisonResistChange.text = string.Empty;
        fireResistChange.text = string.Empty;
        iceResistChange.text = string.Empty;
        lightResistChange.text = string.Empty;
        shadowResistChange.text = string.Empty;

        // Each difference is this pet minus the comparison pet: 120 health against 100 gives +20,
        // shown green as "(+20)".
        if (comparePet != null) {

            SetChangedTextValue(hpChange, myPetData.healthBonus - comparePet.healthBonus);
            SetChangedTextValue(hpRegenChange, myPetData.healthRegenBonus - comparePet.healthRegenBonus);
            SetChangedTextValue(attackSpeedChange, myPetData.AttackSpeedBonusPercentage - comparePet.AttackSpeedBonusPercentage);
            SetChangedTextValue(damageChange, myPetData.attackDamageBonus - comparePet.attackDamageBonus);
            SetChangedTextValue(manaChange, myPetData.manaBonus - comparePet.manaBonus);
            SetChangedTextValue(manaRegenChange, myPetData.manaRegenBonus - comparePet.manaRegenBonus);
            SetChangedTextValue(moveSpeedChange, myPetData.movementSpeedBonus - comparePet.movementSpeedBonus);
            SetChangedTextValue(physicalResistChange, myPetData.physicalDef - comparePet.physicalDef);
            SetChangedTextValue(poisonResistChange, myPetData.poisonDef - comparePet.poisonDef);
            SetChangedTextValue(fireResistChange, myPetData.fireDef - comparePet.fireDef);
            SetChangedTextValue(iceResistChange, myPetData.iceDef - comparePet.iceDef);
            SetChangedTextValue(lightResistChange, myPetData.lightDef - comparePet.lightDef);
            SetChangedTextValue(shadowResistChange, myPetData.shadowDef - comparePet.shadowDef);

        }
        else {
            // A zero difference makes SetChangedTextValue deactivate the label, so this branch
            // hides every change label.
            SetChangedTextValue(hpChange, 0);
            SetChangedTextValue(hpRegenChange, 0);
            SetChangedTextValue(attackSpeedChange, 0);
            SetChangedTextValue(damageChange, 0);
            SetChangedTextValue(manaChange, 0);
            SetChangedTextValue(manaRegenChange, 0);
            SetChangedTextValue(moveSpeedChange, 0);
            SetChangedTextValue(physicalResistChange, 0);
            SetChangedTextValue(poisonResistChange, 0);
            SetChangedTextValue(fireResistChange, 0);
            SetChangedTextValue(iceResistChange, 0);
            SetChangedTextValue(lightResistChange, 0);
            SetChangedTextValue(shadowResistChange, 0);
        }

    }

    /// <summary>
    /// positiveIsBad flips the colours for stats where a rise is worse; every call in this class
    /// uses the default, so gains are green.
    /// </summary>
    private void SetChangedTextValue(TMPro.TextMeshProUGUI textChanged, float difference, bool positiveIsBad = false) {
        // Exact float comparison: a difference of 0.04 is nonzero and still shows, formatted as
        // "(+0)".
        if (difference != 0) {
            // The two format sections give "(+2.5)" for 2.5 and "(-3)" for -3.
            textChanged.text = difference.ToString("(+0.#);(-0.#)");
            if (positiveIsBad) {
                textChanged.color = (difference >= 0) ? COLOR_NEGATIVE_CHANGE : COLOR_POSITIVE_CHANGE;
            }
            else {
                textChanged.color = (difference >= 0) ? COLOR_POSITIVE_CHANGE : COLOR_NEGATIVE_CHANGE;
            }
            // The label is reactivated here because an earlier call with zero may have deactivated
            // it.
            textChanged.gameObject.SetActive(true);
        }
        else {
            textChanged.gameObject.SetActive(false);
        }
    }

}
