using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of every screen and window. MenuManager keeps Panels on its navigation stack and runs their lifecycle:
/// ScreenWillAppear/ScreenDidAppear when shown, ScreenWillGainFocus/ScreenDidGainFocus when on top,
/// ScreenLostFocus when covered, ScreenWillDisappear/ScreenDidDisappear when leaving.
/// </summary>
public class Panel : MonoBehaviour
{
	public enum PanelNames { MetaMap, MultiplayerMap, CastleBuilder, SlideShow }

	public Sprite background;	// shown on MenuManager.backgroundObject by screens that use it
	public string path = string.Empty;	// the screen's path (shops set theirs)

	Animator __animator;
	Canvas __canvas;
	CanvasGroup __canvasGroup;
	GraphicRaycaster __graphicRaycaster;

	protected Animator _animatorComponent { get { if (__animator == null) __animator = GetComponent<Animator>(); return __animator; } }
	public Canvas canvasComponent { get { if (__canvas == null) __canvas = GetComponent<Canvas>(); return __canvas; } }
	protected CanvasGroup canvasGroupComponent
	{
		get
		{
			if (__canvasGroup == null)
			{
				__canvasGroup = GetComponent<CanvasGroup>();
				if (__canvasGroup == null) __canvasGroup = gameObject.AddComponent<CanvasGroup>();
			}
			return __canvasGroup;
		}
	}
	protected GraphicRaycaster graphicRaycaster { get { if (__graphicRaycaster == null) __graphicRaycaster = GetComponent<GraphicRaycaster>(); return __graphicRaycaster; } }

	/// <summary>
	/// Instantiates the panel prefab of that name from Resources (keeping the "(Clone)" name the tutorials look for),
	/// parents it under MenuManager and initializes it. Null when the prefab holds no Panel.
	/// </summary>
	public static Panel LoadPanel(string pPanelName)
	{
		GameObject prefab = Resources.Load(pPanelName) as GameObject;
		if (prefab == null)
		{
			Debug.LogError("Panel.LoadPanel: no prefab " + pPanelName);
			return null;
		}

		GameObject go = Instantiate(prefab) as GameObject;
		MenuManager menuManager = Singleton<MenuManager>.Instance;
		if (menuManager != null)
		{
			go.transform.SetParent(menuManager.uiPanelSpawnRoot != null ? menuManager.uiPanelSpawnRoot.transform : menuManager.transform, false);
		}

		Panel panel = go.GetComponent<Panel>();
		if (panel == null)
		{
			Debug.LogError("Panel.LoadPanel: " + pPanelName + " holds no Panel");
			Destroy(go);
			return null;
		}

		panel.Initialize();
		return panel;
	}

	public virtual void Initialize()
	{
	}

	public virtual void Show(bool pImmediate, int pLayer)
	{
		gameObject.SetActive(true);

		if (canvasComponent != null)
		{
			canvasComponent.sortingOrder = pLayer;
		}

		CanvasSortingOffset[] offsets = GetComponentsInChildren<CanvasSortingOffset>(true);
		for (int i = 0; i < offsets.Length; ++i)
		{
			offsets[i].ApplyOffset();
		}

		if (!pImmediate && _animatorComponent != null)
		{
			_animatorComponent.Play("Show", -1, 0f);
		}
	}

	public virtual void Hide(bool pImmediate)
	{
		gameObject.SetActive(false);
	}

	public virtual void Exit()
	{
		StopAllCoroutines();
	}

	public virtual void PreventInteractivity()
	{
		canvasGroupComponent.interactable = false;
		if (graphicRaycaster != null)
		{
			graphicRaycaster.enabled = false;
		}
	}

	/// <summary>
	/// Closes this panel: pops the stack down to and including it.
	/// </summary>
	public virtual void PopScreen()
	{
		Singleton<MenuManager>.Instance.PopScreen(this);
	}

	public virtual IEnumerator ScreenWillAppear() { yield break; }
	public virtual IEnumerator ScreenDidAppear() { yield break; }
	public virtual IEnumerator ScreenWillDisappear() { yield break; }
	public virtual IEnumerator ScreenDidDisappear() { yield break; }
	public virtual IEnumerator ScreenWillGainFocus() { yield break; }
	public virtual IEnumerator ScreenDidGainFocus() { yield break; }
	public virtual IEnumerator ScreenLostFocus() { yield break; }

	/// <summary>
	/// Length of the longest clip playing on the animator's first layer, or zero.
	/// </summary>
	protected float GetPlayingAnimationTime()
	{
		if (_animatorComponent == null)
			return 0f;

		AnimatorClipInfo[] clipInfo = _animatorComponent.GetCurrentAnimatorClipInfo(0);
		float time = 0f;
		for (int i = 0; i < clipInfo.Length; i++)
		{
			time = Mathf.Max(time, clipInfo[i].clip.length);
		}
		return time;
	}
}
