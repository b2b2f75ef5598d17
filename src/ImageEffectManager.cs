/*
 * Shakes every camera in the scene for a set time. ShakeCamera starts a coroutine that, once per
 * frame, places each camera at a random point within pShakeStrength of its starting position until the
 * summed frame time reaches pShakeLength, then puts each camera back at its starting position.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ImageEffectManager : Singleton<ImageEffectManager> {

	public GameObject uiRootImageEffects;
	public GameObject imageEffectSpawnRoot;
	public Camera imageEffectCam;

	bool _isCameraFlashing;
	Color _curFlashColor;

	public ImageEffectManager(){}

	public void Initialize()
	{
		_isCameraFlashing = false;
		_curFlashColor = Color.white;
	}
	
	public void ShakeCamera(float pLength, float pShakeStrength)
	{
		StartCoroutine(__HandleShakeCamera(pLength, pShakeStrength));
	}
	
	IEnumerator __HandleShakeCamera(float pShakeLength, float pShakeStrength)
	{
		float shakeTimer = 0f;
		bool isShaking = true;
		
		// Cameras are collected once, when the shake starts, so any that appear later are not
		// moved.
		Camera[] camObjs = FindObjectsOfType(typeof(Camera)) as Camera[];
		Vector3[] camStartPos = new Vector3[camObjs.Length];
		for(int i = 0, imax = camObjs.Length; i < imax; i++)
			camStartPos[i] = camObjs[i].transform.position;
		
		
		while(isShaking)
		{
			for(int i = 0, imax = camObjs.Length; i < imax; i++)
				camObjs[i].transform.position = camStartPos[i] + UnityEngine.Random.insideUnitSphere * pShakeStrength;
			
			shakeTimer += Time.deltaTime;
			
			// The check follows the move, so even a zero length moves the cameras for one frame;
			// 0.5 s at 60 fps is about 30 frames.
			if( shakeTimer >= pShakeLength )
			{
				isShaking = false;
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		for(int i = 0, imax = camObjs.Length; i < imax; i++)
			camObjs[i].transform.position = camStartPos[i];
	}
}
