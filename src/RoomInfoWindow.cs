/*
 * Panel that shows an actor's map editor icon, display name and description, filled by Initialize.
 */
using UnityEngine;

public class RoomInfoWindow : Panel
{
	public UnityEngine.UI.Image imageIcon;
	public TMPro.TextMeshProUGUI textTitle;
	public TMPro.TextMeshProUGUI textDescription;

	public void Initialize( ActorData pActorData )
	{
		imageIcon.sprite = SpriteUtils.Instance.GetMapEditorSprite( pActorData );
		textTitle.text = pActorData.displayName;
		textDescription.text = pActorData.description;
	}
}
