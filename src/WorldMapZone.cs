/*
 * One zone button on the world map. Initialize must run before any click. It stores the zone
 * details and the owning window and sets the locked look. Clicking a locked zone opens the zone
 * info popup, while an unlocked zone asks the window to travel there.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WorldMapZone : MonoBehaviour {

    public int zoneID;
    public Button zoneButton;
    public GameObject lockIcon;
    public TextMeshProUGUI nameText;

    ZoneDetails zoneDetails;
    WorldMapWindow worldMapWindow;
    bool isLocked;

    public void Initialize(ZoneDetails pZoneDetails, WorldMapWindow pWorldMapWindow) {
        zoneDetails = pZoneDetails;
        worldMapWindow = pWorldMapWindow;

        // Missing details count as locked, which disables the button. The name text is then left
        // as it was.
        isLocked = zoneDetails == null || zoneDetails.IsLocked;

        lockIcon.SetActive(isLocked);
        zoneButton.interactable = !isLocked;

        if(zoneDetails != null) {
            nameText.text = zoneDetails.zoneName;
            nameText.gameObject.SetActive(!isLocked);
        }
    }

    public void BtnAction_SelectZone(){
        if(isLocked){
            MenuManager.Instance.DisplayZoneInfoPopup(zoneDetails);
        } else {
            // This uses the ID from the details, not the zoneID field.
            worldMapWindow.GoToZone(zoneDetails.zoneID);
        }
    }
}
