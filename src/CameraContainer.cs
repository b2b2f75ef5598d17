/*
 * Drives a pair of cameras as one: it keeps their orthographic sizes equal and shakes the
 * game-world camera with DOTween, then eases it back to the local position it had at Start.
 */
using UnityEngine;

using DG.Tweening;

public class CameraContainer : MonoBehaviour {
    //the camerasParent is the gameobject that contains both the game world camera
    //and the ugui world camera, so the setter doesn't have to apply to both manually
    public Transform camerasParent;
    public Camera gameWorldCam;
    public Camera uiWorldCam;
    public BoxCollider bounds;

    private Vector3 originPos;
    
    public void Start() {
        if (bounds == null) {
            bounds = GameManager.FindObjectTypeRecursively<BoxCollider>(gameObject);
        }
        originPos = gameWorldCam.transform.localPosition;

		// When a CastleViewerInterface exists in the scene, the UI world camera is switched off.
		if (GameObject.FindObjectOfType<CastleViewerInterface> ()) {
			uiWorldCam.gameObject.SetActive (false);
		}
    }

    public void OnDisable() {
        if (gameWorldCam != null) {
            gameWorldCam.transform.DOKill();
        }
        if (uiWorldCam != null) {
            uiWorldCam.transform.DOKill();
        }
    }

    public void SetOrthographicSize(float pSize) {
        gameWorldCam.orthographicSize = pSize;
        uiWorldCam.orthographicSize = pSize;
    }

    public void ScreenShake(float pDuration, float pStrength, int pVibrato = 10, float pRandomness = 90f) {
        // Killing running tweens first stops an earlier shake or reset from fighting the new
        // shake.
        gameWorldCam.transform.DOKill();
        gameWorldCam.transform.DOShakePosition(pDuration, pStrength, pVibrato, pRandomness).OnComplete(ResetPosition);
    }

    public void ResetPosition() {
        gameWorldCam.transform.DOKill();
        // Moves back over 0.5 seconds to the local position saved in Start.
        gameWorldCam.transform.DOLocalMove(originPos, 0.5f);
    }
}
