/*
 * Shows an actor's stats in an editor info panel. Initialize copies name, description, combat
 * values and six elemental defences from an ActorData into text fields, and picks the mugshot and
 * element icon sprites. Show also destroys any object held in currentObj before the panel is
 * displayed. Subclasses override Initialize and read myActorData afterwards.
 */
using UnityEngine;
using TMPro;


public class MapEditorDefenseInfoWindow : Panel {
	
	public Transform objSpawnPoint;
	
	
	public Light myLight;
	
	public TextMeshProUGUI textObjectName;
	public TextMeshProUGUI textObjectDescription;
	public TextMeshProUGUI textObjectHP;
	public TextMeshProUGUI textObjectDamage;
	public TextMeshProUGUI textObjectRange;
	public TextMeshProUGUI textObjectSpeed;
	public TextMeshProUGUI textPhysicalDefense;
	public TextMeshProUGUI textPoisonDefense;
	public TextMeshProUGUI textFireDefense;
	public TextMeshProUGUI textIceDefense;
	public TextMeshProUGUI textLightDefense;
	public TextMeshProUGUI textShadowDefense;
	
	public UnityEngine.UI.Image objectMugshot;
	
	public UnityEngine.UI.Image imageElement;
	
	/// <summary>
	/// Set by Initialize, and read later by subclasses such as the upgrade window, so Initialize
	/// must run first.
	/// </summary>
	protected ActorData myActorData;
	
	protected GameObject currentObj;
	
	public override void Show (bool pImmediate, int pLayer)
	{
		base.Show (pImmediate, pLayer);
		if(currentObj != null)
		{
			Destroy(currentObj);
		}
	}
	
	public virtual void Initialize(ActorData pData)
	{
		myActorData = pData;
		textObjectName.text = myActorData.displayName;
		textObjectDescription.text = myActorData.description;
		// "0" rounds to a whole number (12.6 shows as 13), while "0.#" below keeps at most one
		// decimal (1.54 shows as 1.5, 2.0 as 2).
		textObjectHP.text = ""+myActorData.health.ToString("0");
		textObjectDamage.text = ""+myActorData.baseDamage.ToString("0");
		textObjectRange.text = ""+myActorData.detectRange.ToString("0.#");
		textObjectSpeed.text = ""+myActorData.baseAttackSpeed.ToString("0.#");
		// Defence values are printed as stored with a percent sign appended, so 25 shows as 25%.
		textPhysicalDefense.text = ""+(myActorData.physicalDefence).ToString("0")+"%";
		textPoisonDefense.text = ""+(myActorData.poisonDefence).ToString("0")+"%";
		textFireDefense.text = ""+(myActorData.fireDefence).ToString("0")+"%";
		textIceDefense.text = ""+(myActorData.iceDefence).ToString("0")+"%";
		textLightDefense.text = ""+(myActorData.lightDefence).ToString("0")+"%";
		textShadowDefense.text = ""+(myActorData.shadowDefence).ToString("0")+"%";
		 
		objectMugshot.sprite = SpriteUtils.Instance.GetMapEditorSprite(myActorData);
		// The element sprite is looked up by name: StrengthElement_ followed by the elementType
		// enum name.
		imageElement.sprite = SpriteUtils.Instance.GetGeneralSprite("StrengthElement_"+myActorData.elementType.ToString());
		
		string prefabPath = string.Empty;
		if(pData.actorType == ActorType.Monster)
		{
			prefabPath = "Characters/Monster/"+pData.internalName+"/Monster"+pData.internalName;
		}
		else
		{
			prefabPath = "CastleBuilder/"+pData.actorType+"/"+pData.internalName;
		}
		
	}
	
}
