/*
 * Fills a window with one revenue generator's stats: its name, description, health, storage,
 * hourly production, six defence percentages, a portrait and the icon of the resource it produces.
 * Initialize does all of this work and is virtual so the upgrade window can extend it. Show
 * destroys any preview object still held in currentObj before the window appears again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorRevGenInfoWindow : Panel 
{
	public Transform objSpawnPoint;
	public Light myLight;
	public TextMeshProUGUI textObjectName;
	public TextMeshProUGUI textObjectDescription;
	public TextMeshProUGUI textObjectHP;
	public TextMeshProUGUI textCapacity;
	public TextMeshProUGUI textProduction;
	public GameObject productionGameObject;

	public TextMeshProUGUI textPhysicalDefense;
	public TextMeshProUGUI textPoisonDefense;
	public TextMeshProUGUI textFireDefense;
	public TextMeshProUGUI textIceDefense;
	public TextMeshProUGUI textLightDefense;
	public TextMeshProUGUI textShadowDefense;

	public Image imageProductType;
	public Image objectMugshot;

    /// <summary>
    /// Kept for subclasses, which read it after calling Initialize.
    /// </summary>
    protected RevGenData myRevGenData;
	protected GameObject currentObj;

	public override void Show(bool pImmediate = false, int pLayer = GlobalGUIValues.GUI_LAYER_BASE) 
	{
		base.Show(pImmediate, pLayer);
		if(currentObj != null) 
		{
			Destroy(currentObj);
		}
	}

	public virtual void Initialize(RevGenData pData) 
	{
		this.myRevGenData = pData;
		// On null data the error is logged and every label keeps its previous text.
		if(myRevGenData == null) 
		{
			Debug.LogError("REV GEN DATA NULL");
			return;
		}
		textObjectName.text = myRevGenData.displayName;
		textObjectDescription.text = myRevGenData.description;
		// Format "0" rounds to a whole number, so a health of 249.6 shows as 250.
		textObjectHP.text = string.Empty + myRevGenData.health.ToString("0");
		textCapacity.text = string.Empty + myRevGenData.maxStorage.ToString("0");
		textProduction.text = string.Empty + myRevGenData.ProductionPerHour.ToString("0") + "/hr";

		// The production row is shown only for generators with a positive per-second rate, while
		// the label itself shows the per-hour figure.
		if(myRevGenData.prodPerSecond > 0)
		{
			productionGameObject.SetActive(true);
		}
		else
		{
			productionGameObject.SetActive(false);
		}

		textPhysicalDefense.text = string.Empty + myRevGenData.physicalDefence.ToString("0") + "%";
		textPoisonDefense.text = string.Empty + myRevGenData.poisonDefence.ToString("0") + "%";
		textFireDefense.text = string.Empty + myRevGenData.fireDefence.ToString("0") + "%";
		textIceDefense.text = string.Empty + myRevGenData.iceDefence.ToString("0") + "%";
		textLightDefense.text = string.Empty + myRevGenData.lightDefence.ToString("0") + "%";
		textShadowDefense.text = string.Empty + myRevGenData.shadowDefence.ToString("0") + "%";

		objectMugshot.sprite = Singleton<SpriteUtils>.Instance.GetMapEditorSprite(pData);
		// The icon name is built from the resource enum's name with an "Icon_" prefix.
		imageProductType.sprite = Singleton<SpriteUtils>.Instance.GetGeneralSprite("Icon_" + myRevGenData.generatedResource.ToString());
	}
}
