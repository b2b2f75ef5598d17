/*
 * Plays a label's Show animation once, then destroys or hides the label. The canvas group stays
 * transparent until the animator has actually entered Show, so the label never flashes in its
 * resting pose. The wait after that lasts as long as the longest clip currently playing.
 */
using System.Collections;
using UnityEngine;

public class FloatingTextLabel : MonoBehaviour
{
	public Animator animator;

	public CanvasGroup canvasGroup;

	[HideInInspector]
	public bool destroyOnAnimationEnd = true;

	private void Awake()
	{
		if (canvasGroup != null)
		{
			canvasGroup.alpha = 0f;
		}
	}

	public Coroutine PlayAnimation()
	{
		if (canvasGroup != null)
		{
			canvasGroup.alpha = 0f;
		}
		base.gameObject.SetActive(true);
		return StartCoroutine(__PlayAnimation());
	}

	private IEnumerator __PlayAnimation()
	{
		string pAnimationName = "Show";
		// Waiting until the end of the frame gives the freshly activated animator a frame before
		// it is queried.
		yield return new WaitForEndOfFrame();
		if (animator.HasState(0, Animator.StringToHash(pAnimationName)))
		{
			animator.Play(pAnimationName, 0, 0f);
			while (!animator.GetCurrentAnimatorStateInfo(0).IsName(pAnimationName))
			{
				yield return new WaitForEndOfFrame();
			}
			float playingAnimationTime = GetPlayingAnimationTime();
			if (canvasGroup != null)
			{
				canvasGroup.alpha = 1f;
			}
			yield return new WaitForSeconds(playingAnimationTime);
		}
		// Without a Show state the label ends at once, still transparent.
		if (destroyOnAnimationEnd)
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	public float GetPlayingAnimationTime()
	{
		AnimatorClipInfo[] currentAnimatorClipInfo = animator.GetCurrentAnimatorClipInfo(0);
		float num = 0f;
		for (int i = 0; i < currentAnimatorClipInfo.Length; i++)
		{
			// Takes the longest clip on layer 0, or zero if none is playing.
			num = Mathf.Max(num, currentAnimatorClipInfo[i].clip.length);
		}
		return num;
	}
}
