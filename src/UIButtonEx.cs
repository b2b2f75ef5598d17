/*
 * Adds enabled, disabled and hidden states on top of the color tweening, storing the enabled state
 * as the attached Collider's enabled flag; without a Collider the button always reads as disabled.
 * Setting isEnabled also tweens to the original or disabled color, while IsColliderEnabled changes
 * only the collider.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button Ex")]
public class UIButtonEx : UIButtonColorEx
{
	public Color disabledColor = Color.grey;
	public bool isHidden = false;
	
	protected override void OnEnable()
	{
		if (isEnabled)
		{
			base.OnEnable();
		}
		else
		{
			// A disabled button snaps straight to disabledColor on enable rather than tweening.
			UpdateColor(false, true);
		}
	}
	
	public override void OnHover (bool isOver)
	{
		if (isEnabled)
		{
			base.OnHover(isOver);
		}
	}
	
	public override void OnPress (bool isPressed)
	{
		if (isEnabled)
		{
			base.OnPress(isPressed);
		}
	}
	
	/// <summary>
	/// Whether the button is enabled.
	/// </summary>
	public bool isEnabled
	{
		get
		{
			Collider col = GetComponent<Collider>();
			return col && col.enabled;
		}
		set
		{
			Collider col = GetComponent<Collider>();
			if (!col) return;
			
			// The color is updated only on a real change, so setting the same value does not
			// restart a tween.
			if (col.enabled != value)
			{
				col.enabled = value;
				UpdateColor(value, false);
			}
		}
	}

	public bool IsColliderEnabled
	{
		get
		{
			Collider col = GetComponent<Collider>();
			return col && col.enabled;
		}

		set 
		{
			Collider col = GetComponent<Collider>();
			if (!col) return;
			
			col.enabled = value;
		}


	}
    
	/// <summary>
	/// Update the button's tweened color.
	/// </summary>
	public void UpdateColor (bool shouldBeEnabled, bool immediate)
	{
		if (tweenTargets != null) 
		{
			if (!mStarted)
			{
				mStarted = true;
				// Init runs lazily here so mColors exists when UpdateColor is called before Start.
				Init();
			}
			
			for (int i = 0; i < tweenTargets.Length; ++i)
			{
				Color c = shouldBeEnabled ? mColors[i] : disabledColor;
				TweenColor tc = TweenColor.Begin(tweenTargets[i], 0.15f, c);
				
				if (immediate)
				{
					tc.color = c;
					tc.enabled = false;
				}
			}
		}
	}

	public void Show()
	{
		isEnabled = true;
		isHidden = false;
	}

	//HIDE
	public void Hide(bool pImmediate = false)
	{
		isEnabled = false;
		
		isHidden = true;
		
		//Alpha the color...
		if (tweenTargets != null)
		{
			// Hidden means fully transparent light grey; Show only re-enables, and the isEnabled
			// setter then tweens back to the original colors.
			Color c = new Color(0.8f, 0.8f, 0.8f, 0.0f);
			
			for (int i = 0; i < tweenTargets.Length; ++i)
			{
				TweenColor tc = TweenColor.Begin(tweenTargets[i], 0.15f, c);
				
				if (pImmediate)
				{
					tc.color = c;
					tc.enabled = false;
				}
			}
		}

	}
}
