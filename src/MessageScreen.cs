/*
 * Runs a shared modal message panel with a title line, an optional close button for errors, a
 * simulated loading progress bar and rotating loading tips. Instance reuses the top-most screen
 * when it is already a MessageScreen, or else loads the panel prefab. Initialize must run before
 * any loading animation, because it fills the list of progress sequences. The automatic loop
 * replays a loading animation with a half-second pause until StopPlayingRandomAnimations clears
 * the flag.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

[ExecuteInEditMode]
public class MessageScreen : Panel
{
	private static MessageScreen __instance;
	/// <summary>
	/// Cached after the first lookup. Unity's overloaded null check treats a destroyed panel as
	/// null, so a destroyed panel is looked up again.
	/// </summary>
	public static MessageScreen Instance
	{
		get
		{
			if (__instance == null)
			{
				if (Singleton<MenuManager>.Instance.TopMostScreen is MessageScreen)
				{
					__instance = (MessageScreen) Singleton<MenuManager>.Instance.TopMostScreen;
				}
				else
				{
					__instance = (MessageScreen) Panel.LoadPanel("Panel_MessageScreen");
				}
			}

			return __instance;
		}
	}
	
	public float loadingTipDisplayTime = 5f;
	public TextMeshProUGUI titleLabel;

	public Slider progressBar;
	public Button closeButton;
	public Button backgroundCloseButton;

	private List<float []> __loadingSequences;

	private int __animationShow;

	private Coroutine __automaticAnimationsCoroutine;
	private bool __playingAutomaticAnimations;
	private Coroutine __loopRandomTipsCoroutine;

	public bool isPlayingAnimation;

	public override void Initialize()
	{
		base.Initialize();
		__loadingSequences = new List<float[]>();

		// Each sequence lists slider targets that are tweened to in turn, and one sequence is
		// picked at random per pass. Every sequence ends at 1.0, so the bar always fills.
		float [] loadingProgress1 = { 0.1f, 0.3f, 0.7f , 1.0f};
		float [] loadingProgress2 = { 0.2f, 0.5f, 0.9f , 1.0f};
		float [] loadingProgress3 = { 0.3f, 0.4f, 0.7f , 1.0f};

		float [] loadingProgress4 = { 0.4f, 0.6f, 0.8f , 1.0f};
		float [] loadingProgress5 = { 0.5f, 0.7f, 0.9f , 1.0f};
		float [] loadingProgress6 = { 0.6f, 0.3f, 0.4f , 1.0f};

		__loadingSequences.Add(loadingProgress1);
		__loadingSequences.Add(loadingProgress2);
		__loadingSequences.Add(loadingProgress3);
		__loadingSequences.Add(loadingProgress4);
		__loadingSequences.Add(loadingProgress5);
		__loadingSequences.Add(loadingProgress6);

		__animationShow = Animator.StringToHash("Show");
		__playingAutomaticAnimations = false;
		__automaticAnimationsCoroutine = null;

		//setup UI
		closeButton.gameObject.SetActive(false);
		backgroundCloseButton.gameObject.SetActive(false);
	}




	public Coroutine PlayLoadingAnimation()
	{
		return StartCoroutine(__PlayLoadingAnimation());
	}

	public IEnumerator __PlayLoadingAnimation()
	{
		progressBar.value = 0.0f;
		// Waits until the panel's current animator state on layer 0 has finished before the bar
		// appears.
		yield return StartCoroutine(WaitForAnimationToFinish());

		int loadingSequenceIndex = Random.Range(0, __loadingSequences.Count);
		float [] loadingSequence = __loadingSequences[loadingSequenceIndex];
		yield return ShowProgressBar();
		int idx = 0;
		while (idx < loadingSequence.Length)
		{
			// Each step tweens from the current value to the next target over 0.3 seconds; e.g.
			// the second sequence moves 0, 0.2, 0.5, 0.9, 1.0 in 1.2 seconds.
			yield return DOTween.To(() => progressBar.value, x => progressBar.value = x, loadingSequence[idx], 0.3f).WaitForCompletion();
			idx++;
		}
		yield return HideProgressBar();
		// __PlaySliderAnimation sets this flag to true; it is reset here only after the hide
		// animation.
		isPlayingAnimation = false;
	}

	public IEnumerator WaitForAnimationToFinish()
	{
		bool animationInProgress = true;


		while (animationInProgress)
		{
			AnimatorStateInfo info = _animatorComponent.GetCurrentAnimatorStateInfo(0);
			// A normalizedTime of 1 or more means one full play of the state; the check is polled
			// once per frame.
			if (info.normalizedTime >= 1.0f)
			{
				animationInProgress = false;
			}
			yield return new WaitForEndOfFrame();
		}
	}

	public Coroutine ShowErrorScreen(string message)
	{
		titleLabel.text = message;
		closeButton.gameObject.SetActive(true);
		backgroundCloseButton.gameObject.SetActive(true);

		// The screen is presented only when it is not already on top. Otherwise the text and
		// buttons change in place and null is returned, so callers must handle a null coroutine.
		if (Singleton<MenuManager>.Instance.TopMostScreen != this)
		{
			return Singleton<MenuManager>.Instance.PresentModalScreen(this);
		}
		return null;
	}

	public Coroutine ShowMessageScreen(string message)
	{
		titleLabel.text = message;
		closeButton.gameObject.SetActive(false);
		backgroundCloseButton.gameObject.SetActive(false);

		if (Singleton<MenuManager>.Instance.TopMostScreen != this)
		{
			Log.Instance.Add("--------GOING TO PRESENT THE MODEL MESSAGE SCREEN NOW");
			return Singleton<MenuManager>.Instance.PresentModalScreen(this);
		}
		Log.Instance.Add("--------NOT PRESENTING THE MESSAGE SCREEN");
		return null;
	}

	public void StartPlayingAnimations()
	{
		if (__automaticAnimationsCoroutine != null) return;

		__playingAutomaticAnimations = true;
		__automaticAnimationsCoroutine = StartCoroutine(__PlayAnimationsAutomatically());
	}

	IEnumerator __PlayAnimationsAutomatically()
	{
		while (__playingAutomaticAnimations)
		{
			yield return PlayLoadingAnimation();
			yield return new WaitForSeconds(0.5f);
		}
		__automaticAnimationsCoroutine = null;
	}

	/// <summary>
	/// The loop does not stop at once: it exits after the current pass and its pause, then clears
	/// the coroutine field. The returned coroutine is null if the loop was never started.
	/// </summary>
	public Coroutine StopPlayingRandomAnimations()
	{
		__playingAutomaticAnimations = false;
		return __automaticAnimationsCoroutine;
	}

	public void StartLoopingRandomTips()
	{
		__loopRandomTipsCoroutine = StartCoroutine(__LoopRandomTips());
	}

	public void StopLoopingRandomTips()
	{
		if (__loopRandomTipsCoroutine != null)
		{
			StopCoroutine(__loopRandomTipsCoroutine);
			__loopRandomTipsCoroutine = null;
		}
	}

	IEnumerator __LoopRandomTips()
	{
		while (true)
		{
			// Replaces the title with a new tip every loadingTipDisplayTime seconds, 5 by default,
			// until StopLoopingRandomTips is called.
			titleLabel.text = Singleton<GameManager>.Instance.RandomLoadingTip;
			yield return new WaitForSeconds(loadingTipDisplayTime);
		}
	}

	public Coroutine ShowProgressBar()
	{
		progressBar.value = 0;
		return StartCoroutine(__PlaySliderAnimation("ProgressBarAnimationShow"));
	}

	public Coroutine HideProgressBar()
	{
		return StartCoroutine(__PlaySliderAnimation("ProgressBarAnimationHide"));
	}

	IEnumerator __PlaySliderAnimation(string animationToPlay)
	{
		isPlayingAnimation = true;
		_animatorComponent.Play(animationToPlay);
		// The wait lets the animator enter the new state before its length is read, so the
		// coroutine lasts as long as that clip.
		yield return new WaitForEndOfFrame();
		AnimatorStateInfo info = _animatorComponent.GetCurrentAnimatorStateInfo(0);
		yield return new WaitForSeconds(info.length);
	}
}
