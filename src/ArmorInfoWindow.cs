/*
 * Fills an armour info window with the stats of one armour piece. When a second piece is given, it
 * shows the signed difference of each stat next to it in green or red. The two-argument Initialize
 * passes no comparison, which hides every difference label, and the skill button opens the info
 * window for the skill passed in.
 */
using ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ArmorInfoWindow : EquipmentInfoWindow
{
	/// <summary>
	/// Text colours for the difference labels: green for a gain, red for a loss.
	/// </summary>
	private static Color COLOR_POSITIVE_CHANGE = new Color(0f, 1f, 0.24f);
	private static Color COLOR_NEGATIVE_CHANGE = new Color(1f, 0f, 0f);
	
	public TextMeshProUGUI hpBonus;
	public TextMeshProUGUI damage;
	public TextMeshProUGUI range;
	public TextMeshProUGUI speed;
	public TextMeshProUGUI duration;
	public TextMeshProUGUI radius;
	public TextMeshProUGUI hpRegen;
	public TextMeshProUGUI manaRegen;
	public TextMeshProUGUI physicalResist;
	public TextMeshProUGUI poisonResist;
	public TextMeshProUGUI fireResist;
	public TextMeshProUGUI iceResist;
	public TextMeshProUGUI lightResist;
	public TextMeshProUGUI shadowResist;

	//compare stuff
	public TextMeshProUGUI hpBonusChange;
	public TextMeshProUGUI damageChange;
	public TextMeshProUGUI rangeChange;
	public TextMeshProUGUI speedChange;
	public TextMeshProUGUI physicalResistChange;
	public TextMeshProUGUI poisonResistChange;
	public TextMeshProUGUI fireResistChange;
	public TextMeshProUGUI iceResistChange;
	public TextMeshProUGUI lightResistChange;
	public TextMeshProUGUI shadowResistChange;

	public Button buttonSkill;
	public TextMeshProUGUI textSkillName;

	/// <summary>
	/// myArmor is the piece shown; compareArmor is the baseline its values are subtracted from, or
	/// null when nothing is compared.
	/// </summary>
	protected ArmourData myArmor;
	protected ArmourData compareArmor;
	protected SkillData mySkillData;
	protected SkillData myUpdatedSkillData;

	public void BtnAction_Skill()
	{
		Singleton<MenuManager>.Instance.DisplaySkillInfoWindow (mySkillData);
	}

	public override void Initialize(BaseEquipmentData pEquipData, SkillData pSkillData)
	{
		Initialize (pEquipData, pSkillData, null);
	}

	/// <summary>
	/// Both equipment arguments are cast with as, so data that is not ArmourData becomes null.
	/// </summary>
	public void Initialize(BaseEquipmentData pEquipData, SkillData pSkillData, BaseEquipmentData pCompareEquipData)
	{
		base.Initialize (pEquipData, pSkillData);
		myArmor = pEquipData as ArmourData;
		compareArmor = pCompareEquipData as ArmourData;
		mySkillData = pSkillData;
		// The format "0;-0" rounds to a whole number and adds a minus sign only on negatives, so a
		// value of 12.6 shows as "13" and -3.2 as "-3". The format "0.#" keeps one optional
		// decimal, so 2.5 stays "2.5" and 3 shows as "3".
		hpBonus.text = myArmor.healthBonus.ToString ("0;-0");
		speed.text = myArmor.attackSpeedBonus.ToString ("0.#;-0.#");
		damage.text = myArmor.attackDamageBonus.ToString ("0;-0");
		range.text = myArmor.attackRangeBonus.ToString ("0.#;-0.#");
		duration.text = myArmor.aoeDotLength.ToString ("0.#;-0.#") + "s";
		physicalResist.text = myArmor.physicalAttackBonus.ToString ("0;-0");
		poisonResist.text = myArmor.poisonAttackBonus.ToString ("0;-0");
		fireResist.text = myArmor.fireAttackBonus.ToString ("0;-0");
		iceResist.text = myArmor.iceAttackBonus.ToString ("0;-0");
		lightResist.text = myArmor.lightAttackBonus.ToString ("0;-0");
		shadowResist.text = myArmor.shadowAttackBonus.ToString ("0;-0");
		if(compareArmor != null)
		{
			// Each difference is the shown value minus the compared value, so a shown 40 against a
			// compared 30 gives "(+10)".
			SetChangedTextValue (hpBonusChange, myArmor.healthBonus - compareArmor.healthBonus);
			SetChangedTextValue (speedChange, myArmor.attackSpeedBonus - compareArmor.attackSpeedBonus);
			SetChangedTextValue (damageChange, myArmor.attackDamageBonus - compareArmor.attackDamageBonus);
			SetChangedTextValue (rangeChange, myArmor.attackRangeBonus - compareArmor.attackRangeBonus);
			SetChangedTextValue (physicalResistChange, myArmor.physicalAttackBonus - compareArmor.physicalAttackBonus);
			SetChangedTextValue (poisonResistChange, myArmor.poisonAttackBonus - compareArmor.poisonAttackBonus);
			SetChangedTextValue (fireResistChange, myArmor.fireAttackBonus - compareArmor.fireAttackBonus);
			SetChangedTextValue (iceResistChange, myArmor.iceAttackBonus - compareArmor.iceAttackBonus);
			SetChangedTextValue (lightResistChange, myArmor.lightAttackBonus - compareArmor.lightAttackBonus);
			SetChangedTextValue (shadowResistChange, myArmor.shadowAttackBonus - compareArmor.shadowAttackBonus);
		}
		else
		{
			// With nothing to compare, every difference is zero, which hides all the change
			// labels.
			SetChangedTextValue (hpBonusChange, 0);
			SetChangedTextValue (speedChange, 0);
			SetChangedTextValue (damageChange, 0);
			SetChangedTextValue (rangeChange, 0);
			SetChangedTextValue (physicalResistChange, 0);
			SetChangedTextValue (poisonResistChange, 0);
			SetChangedTextValue (fireResistChange, 0);
			SetChangedTextValue (iceResistChange, 0);
			SetChangedTextValue (lightResistChange, 0);
			SetChangedTextValue (shadowResistChange, 0);
		}
		if (mySkillData != null)
		{
			// The skill sprite and name are updated only when skill data exists; otherwise the
			// button keeps its previous sprite.
			buttonSkill.image.sprite = Singleton<SpriteUtils>.Instance.GetSkillSprite(mySkillData.fileName);
			if(textSkillName != null)
			{
				textSkillName.text = mySkillData.displayName;
			}
		}
	}

	private void SetChangedTextValue(TextMeshProUGUI textChanged, float difference)
	{
		// A zero difference hides the label. Otherwise "(+0.#);(-0.#)" wraps the value in brackets
		// with its sign, so -1.5 shows as "(-1.5)" in red; the >= test only ever sees non-zero
		// values.
		if (difference != 0)
		{
			textChanged.text = difference.ToString ("(+0.#);(-0.#)");
			textChanged.color = (difference >= 0) ? COLOR_POSITIVE_CHANGE : COLOR_NEGATIVE_CHANGE;
			textChanged.gameObject.SetActive(true);
		}
		else
		{
			textChanged.gameObject.SetActive(false);
		}
	}
}
