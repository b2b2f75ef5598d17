/*
 * Tweens the colors of target objects on hover and press. Init records each target's original
 * color from a UIWidget, else its Renderer's material, else a Light, storing them in mColors by
 * index. OnPress and OnHover then tween toward the pressed color, the hover color or the recorded
 * color, and OnDisable snaps any running TweenColor back to the original. The handlers do nothing
 * until Init has finished.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button Color Ex")]
public class UIButtonColorEx : MonoBehaviour
{
	/// <summary>
	/// Widgets that will have their color tweened.
	/// </summary>
	
	public GameObject[] tweenTargets;

	/// <summary>
	/// Color to apply on hover event (mouse only).
	/// </summary>

	public Color hover = new Color(0.6f, 1f, 0.2f, 1f);

	/// <summary>
	/// Color to apply on press event.
	/// </summary>

	public Color pressed = Color.grey;

	/// <summary>
	/// Duration of the tween process.
	/// </summary>

	public float duration = 0.2f;

	/// <summary>
	/// Holds the original colors, in the same order and length as tweenTargets.
	/// </summary>
	protected UnityEngine.Color[] mColors;
	protected bool mStarted = false;
	protected bool mHighlighted = false;
	protected bool isInited = false;

	void Start ()
	{
		if (!mStarted)
		{
			Init();
			mStarted = true;
		}
	}

	protected virtual void OnEnable ()
	{
		if(mStarted && mHighlighted) OnHover(UICamera.IsHighlighted(gameObject));
	}

	void OnDisable ()
	{
		if (mStarted && tweenTargets != null)
		{
			for (int i = 0; i < tweenTargets.Length; ++i)
			{
				TweenColor tc = tweenTargets[i].GetComponent<TweenColor>();

				if (tc != null)
				{
					// Restores the color at once, so a disabled button does not keep a
					// half-finished tween color.
					tc.color = mColors[i];
					tc.enabled = false;
				}
			}
		}
	}

	protected void Init ()
	{
		if(tweenTargets == null) return;
		
		mColors = new UnityEngine.Color[tweenTargets.Length];

		for (int i = 0; i < tweenTargets.Length; ++i)
		{
		    UIWidget widget = tweenTargets[i].GetComponent<UIWidget>();

		    if (widget != null)
			{
				mColors[i] = widget.color;
			} 
			else 
			{
		        Renderer renderer = tweenTargets[i].GetComponent<Renderer>();
		        
				if (renderer != null)
				{
					mColors[i] = renderer.material.color;
				} 
				else 
				{
					Light lt = tweenTargets[i].GetComponent<Light>();

					if (lt != null)
					{
						mColors[i] = lt.color;
					}
					else 
					{
						Debug.LogWarning(NGUITools.GetHierarchy(gameObject) + " has nothing for UIButtonColor to color", this);
						// A target with none of the three disables this component, and its slot in
						// mColors stays at the default color.
						enabled = false;
					}
				}
			}
		}

		isInited = true;
		OnEnable();
	}
	
	/// <summary>
	/// Handle the press event.
	/// </summary>

	public virtual void OnPress (bool isPressed)
	{
		if (enabled && isInited)
		{
			if (!mStarted) Start();
			for (int i = 0; i < tweenTargets.Length; ++i)
			{
				// On release, it uses hover if the pointer is still over the object, otherwise the
				// target's original color.
				TweenColor.Begin(tweenTargets[i], duration, isPressed ? pressed : (UICamera.IsHighlighted(gameObject) ? hover : mColors[i]));
			}
		}
	}

	/// <summary>
	/// Handle the hover event.
	/// </summary>

	public virtual void OnHover (bool isOver)
	{
		if (enabled && isInited)
		{
			if (!mStarted) Start();
			for (int i = 0; i < tweenTargets.Length; ++i)
			{
				TweenColor.Begin(tweenTargets[i], duration, isOver ? hover : mColors[i]);
			}
			// Remembered so that OnEnable can reapply the hover state when the object is
			// re-enabled.
			mHighlighted = isOver;
		}
	}
}
