/*
 * Springs the NGUI draggable panel, at strength 10, so that this object ends at the panel's local
 * origin. Its world position is converted into panel space, and the panel moves to the negative of
 * that point. On axes the panel cannot drag, the target uses this object's own local position
 * component instead.
 */
using UnityEngine;

public class UICenterOnScrollObjectEx : MonoBehaviour {

	public UIDraggablePanel		uiDragPanel = null;

	public void Center()
	{
		Vector3 localV3 = uiDragPanel.transform.worldToLocalMatrix.MultiplyPoint3x4( this.transform.position );
		
	    if (uiDragPanel.scale.x == 0f) {localV3.x = -transform.localPosition.x;}
		if (uiDragPanel.scale.y == 0f) {localV3.y = -transform.localPosition.y;}
	    if (uiDragPanel.scale.z == 0f) {localV3.z = -transform.localPosition.z;}
		
		SpringPanel.Begin( uiDragPanel.gameObject, -localV3, 10f );
	}
}
