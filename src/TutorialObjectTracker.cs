/*
 * Keeps a UI highlight on a target object each frame in LateUpdate. It copies the target's
 * position plus an offset and, when resize is set, also its rect size, scale and rotation. While
 * the target is missing, the first child Image is hidden, and it is shown again once a target is
 * set.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class TutorialObjectTracker : MonoBehaviour {
	public GameObject targetGameObject;
	public Vector3 offset;
	public bool resize;
	public Vector2 sizeOffset = new Vector2();
	public bool listenForTransformChange = true;
	private Vector3 previousTargetPosition;
	public int forceUpdateCalls = 0;
	private Image disabledImage;


	void LateUpdate() {
		if(targetGameObject != null) {

			if(disabledImage != null) {
				disabledImage.enabled = true;
				disabledImage = null;
			}

			// Canvas layouts are rebuilt whenever the target has moved since the last frame;
			// forceUpdateCalls counts how often that happens.
			if(targetGameObject.transform.position != previousTargetPosition) {
				Canvas.ForceUpdateCanvases();
				forceUpdateCalls++;
			}

			gameObject.transform.position = targetGameObject.transform.position + offset;	
			if(resize) {
				RectTransform rect = (RectTransform)gameObject.transform;
				RectTransform rectTarget = (RectTransform)targetGameObject.transform;
				// Size is the target's rect plus sizeOffset; a 100x40 target with a sizeOffset of
				// (10, 10) gives 110x50.
				rect.sizeDelta = new Vector2(rectTarget.rect.width, rectTarget.rect.height) + sizeOffset;
				rect.localScale = rectTarget.localScale;
				rect.rotation = rectTarget.rotation;
			}
			previousTargetPosition = targetGameObject.transform.position;
		}		
		else {
			if(disabledImage == null) { 
				disabledImage = GetComponentInChildren<Image>();
				disabledImage.enabled = false;
			}
		}
	}

	private IEnumerator __SetPosition() {
 		if(targetGameObject != null) {
			gameObject.transform.position = targetGameObject.transform.position + offset;	
			if(resize) {
				RectTransform myRectTransform = (RectTransform)gameObject.transform;
				RectTransform targetRectTransform = (RectTransform)targetGameObject.transform;
				myRectTransform.sizeDelta = new Vector2(targetRectTransform.rect.width, targetRectTransform.rect.height) + sizeOffset;
				myRectTransform.localScale = targetRectTransform.localScale;
				myRectTransform.rotation = targetRectTransform.rotation;
			}
			previousTargetPosition = targetGameObject.transform.position;
		}
		yield return new WaitForEndOfFrame();
	}
}
