using UnityEngine;
using TMPro;
using UnityEngine.UI;
using ExtensionMethods;


/// <summary>
/// Displays the stats of a player's weapon, optionally compared against another weapon.
/// </summary>
public class WeaponInfoWindow : EquipmentInfoWindow
{
    //The text box that will display the weapons damage stat.
    public TextMeshProUGUI damageText;

    //The text box that will display the weapons range stat.
    public TextMeshProUGUI rangeText;

    //The text box that will display the weapons speed stat.
    public TextMeshProUGUI speedText;

    //The text box that will display the weapons strike chance stat.
    public TextMeshProUGUI strikeChanceText;

    //The text box that will display the weapons damage change.
    public TextMeshProUGUI damageChangeText;

    //The text box that will display the weapons range change.
    public TextMeshProUGUI rangeChangeText;

    //The text box that will display the weapons speed change.
    public TextMeshProUGUI speedChangeText;

    //The text box that will display the weapons strike chance change.
    public TextMeshProUGUI strikeChanceChangeText;

    //The image component on the window prefab that will display the icon of the weapon element.
    public Image elementIcon;

    //The weapon that was passed in.
    protected WeaponData myWeapon;

    //When comparing, this is our current weapon.
    protected WeaponData compareWeapon;

    protected SkillData mySkillData;

    private static Color COLOR_POSITIVE_CHANGE = new Color(0, 1f, 0.24f);
    private static Color COLOR_NEGATIVE_CHANGE = new Color(1f, 0, 0);

    public override void Initialize(BaseEquipmentData pEquipData, SkillData pSkillData)
    {
        Initialize(pEquipData, pSkillData, null);
    }

    public void Initialize(BaseEquipmentData pEquipData, SkillData pSkillData, BaseEquipmentData pCompareEquipData)
    {
        base.Initialize(pEquipData, pSkillData);

        myWeapon = pEquipData as WeaponData;
        compareWeapon = pCompareEquipData as WeaponData;
        mySkillData = pSkillData;

        elementIcon.sprite = SpriteUtils.Instance.GetGeneralSprite("StrengthElement_" + myWeapon.elementType);
        damageText.text = myWeapon.attackDamageBonus.ToString("0");
        rangeText.text = myWeapon.attackRangeBonus.ToString("0.#");
        speedText.text = myWeapon.attackFrequency.ToString("0.#") + "/s";
        strikeChanceText.text = myWeapon.attackCritChanceBonus.ToString("0.#");
        damageChangeText.text = string.Empty;
        rangeChangeText.text = string.Empty;
        speedChangeText.text = string.Empty;
        strikeChanceChangeText.text = string.Empty;
        if (compareWeapon != null)
        {
            SetChangedTextValue(damageChangeText, myWeapon.attackDamageBonus - compareWeapon.attackDamageBonus);
            SetChangedTextValue(rangeChangeText, myWeapon.attackRangeBonus - compareWeapon.attackRangeBonus);
            SetChangedTextValue(speedChangeText, myWeapon.attackFrequency - compareWeapon.attackFrequency);
            SetChangedTextValue(strikeChanceChangeText, myWeapon.attackCritChanceBonus - compareWeapon.attackCritChanceBonus);
        }
        else
        {
            SetChangedTextValue(damageChangeText, 0);
            SetChangedTextValue(rangeChangeText, 0);
            SetChangedTextValue(speedChangeText, 0);
            SetChangedTextValue(strikeChanceChangeText, 0);
        }
    }

    private void SetChangedTextValue(TextMeshProUGUI textChanged, float difference, bool positiveIsBad = false)
    {
        if (difference != 0)
        {
            textChanged.text = difference.ToString("(+0.#);(-0.#)");
            if (positiveIsBad)
                textChanged.color = difference >= 0 ? COLOR_NEGATIVE_CHANGE : COLOR_POSITIVE_CHANGE;
            else
                textChanged.color = difference >= 0 ? COLOR_POSITIVE_CHANGE : COLOR_NEGATIVE_CHANGE;
            textChanged.gameObject.SetActive(true);
        }
        else
        {
            textChanged.gameObject.SetActive(false);
        }
    }
}
