/*
 * Shows an unlocked actor's map-editor icon and opens its info window on request. Initialize must
 * run first, because BtnAction_Info reads myActorData.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapEditorUnlock : MonoBehaviour
{
	public ActorData myActorData;

	public Button itemIconButton;

	public void BtnAction_Info()
	{
		switch (myActorData.actorType)
		{
		case ActorType.Defense:
			Singleton<MenuManager>.Instance.DisplayMapEditorDefenseInfoWindow(myActorData);
			break;
		case ActorType.Monster:
			Singleton<MenuManager>.Instance.DisplayEnemyInfoPopup(myActorData as CharacterData);
			break;
		case ActorType.RevGen:
			Singleton<MenuManager>.Instance.DisplayMapEditorRevGenInfoWindow(myActorData as RevGenData);
			// Room and any other actor types open nothing here.
			break;
		}
	}

	public void Initialize(ActorData pActorData)
	{
		myActorData = pActorData;
		itemIconButton.image.sprite = Singleton<SpriteUtils>.Instance.GetMapEditorSprite(myActorData);
	}
}
