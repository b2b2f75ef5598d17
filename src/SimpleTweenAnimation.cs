/*
 * Slides the object's local position to startPos or endPos, using CloudScreenSwiper's intro and
 * outro times.
 */
using UnityEngine;

using DG.Tweening;

public class SimpleTweenAnimation : MonoBehaviour 
{
	public Vector3 startPos = Vector3.zero;
	public Vector3 endPos = Vector3.zero;

	public void OnDisable()
	{
	}

	public void TweenToStart()
	{
		// SetUpdate(true) makes the tween ignore Time.timeScale, so it runs while the game is
		// paused.
		transform.DOLocalMove (startPos, CloudScreenSwiper.INTRO_TIME).SetUpdate (true);
	}

	public void TweenToEnd()
	{
		transform.DOLocalMove (endPos, CloudScreenSwiper.OUTRO_TIME).SetUpdate (true);
	}
}
