/*
 * Relays NGUI's input event messages to another object by name. OnHover, OnPress, OnClick and
 * OnDoubleClick each check the chosen Trigger and call Send. Send uses SendMessage to call
 * functionName with the float[] pParam, either on target or on every object below it. When a
 * tutorial object is set, it hears about every send first and can stop the normal target from
 * getting it. The button counts as enabled while its Collider is enabled, and UpdateImage switches
 * the child UISprite between the normal and disabled sprite names to match.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary> Sends a message to the remote object when something happens. </summary>
[AddComponentMenu("NGUI/Interaction/Button Message Ex")]
public class UIButtonMessageEx : MonoBehaviour
{
	#region membervars

	public string normalSprite;
	public string disabledSprite;
	public GameObject target;
	public GameObject tutorialTarget;
	public string functionName;
	public float[] pParam;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren = false;
	public bool tutTargetIsOverriding = false;

	bool mStarted = false;
	bool mHighlighted = false;
    UISprite uiSprite;

	#endregion

	#region properties

	/// <summary>
	/// Reads and writes the enabled state of the Collider on this object. With no Collider the
	/// getter returns false and the setter does nothing. The sprite is refreshed only when the
	/// value actually changes.
	/// </summary>
	public bool IsEnabled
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

			if (col.enabled != value)
			{
				col.enabled = value;
                UpdateImage();
			}
		}
	}

	#endregion

	/// <summary>
	/// Marks the component as started so OnEnable may replay the hover state, and finds the
	/// UISprite on this object or its children unless one is already held.
	/// </summary>
	void Start () 
	{ 
		mStarted = true;
        if( uiSprite == null )
            uiSprite = GetComponentInChildren<UISprite>();
        UpdateImage();
	}

	/// <summary>
	/// When re-enabled after a hover, asks UICamera whether the pointer is still over the object.
	/// If it is not, OnHover(false) runs and an OnMouseOut trigger fires. The sprite is refreshed
	/// in every case.
	/// </summary>
	void OnEnable () 
	{
		if (mStarted && mHighlighted) 
			OnHover(UICamera.IsHighlighted(gameObject));
			
		UpdateImage();
	}

	/// <summary>
	/// Sends whatever the trigger setting is and whether or not the component is enabled.
	/// </summary>
	public void ForceClick()
	{
		Send();
	}

	void OnHover (bool isOver)
	{
		if (enabled)
		{
			if (isOver && trigger == Trigger.OnMouseOver ||
				!isOver && trigger == Trigger.OnMouseOut)
			{
				Send();
			}
		}
		// Updated even while disabled, so OnEnable knows a hover was in progress.
		mHighlighted = isOver;
	}

	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			if (isPressed && trigger == Trigger.OnPress ||
				!isPressed && trigger == Trigger.OnRelease)
			{
				Send();
			}
		}
	}

	void OnClick () { if (enabled && trigger == Trigger.OnClick) Send(); }
	void OnDoubleClick () { if (enabled && trigger == Trigger.OnDoubleClick) Send(); }

	// loads and sets the button with the corresponding state image
	void UpdateImage()
	{
        // With no sprite found nothing changes. MakePixelPerfect runs whenever a sprite exists,
        // whichever name branch ran.
        if( uiSprite != null )
        {
            if( IsEnabled )
            {
                if( normalSprite != string.Empty )
                    uiSprite.spriteName = normalSprite;
            }
            else if( disabledSprite != string.Empty )
                uiSprite.spriteName = disabledSprite;
                uiSprite.MakePixelPerfect();
		}
	}

	void Send ()
	{
		if (string.IsNullOrEmpty(functionName)) return;
        
		// The tutorial object is told the function name before the normal target is messaged, so
		// it sees every press first.
		if( tutorialTarget != null )
			tutorialTarget.SendMessage( "BtnAction_OnTutorialButtonPress", functionName, SendMessageOptions.DontRequireReceiver );
		
		// The normal target is skipped only when a tutorial object is set and
		// tutTargetIsOverriding is true.
		if( tutorialTarget == null || ( tutorialTarget != null && !tutTargetIsOverriding ) )
		{		
	        // An unset target defaults to this object, and the field keeps that value afterwards.
	        if( target == null ) target = gameObject;

	        // Receivers always get a non-null array, which is empty when no parameters were set.
	        if( pParam == null )
	            pParam = new float[0];

	        if (includeChildren)
	        {
	            // GetComponentsInChildren includes the target itself, so with includeChildren the
	            // target and each active descendant get the message. DontRequireReceiver lets
	            // objects without the method be passed over silently.
	            Transform[] trans = target.GetComponentsInChildren<Transform>();
	            for (int i = 0, imax = trans.Length; i < imax; ++i)
	            {
	                Transform t = trans[i];
	                t.gameObject.SendMessage(functionName, pParam, SendMessageOptions.DontRequireReceiver); 
	            }
	        }
	        else
	        {
	            target.SendMessage(functionName, pParam, SendMessageOptions.DontRequireReceiver);
	        }
		}
	}

    /// <summary>Determines how the message is sent.</summary>
	public enum Trigger
    {
        OnClick, // calls when you release the mouse button while still hovering over the object
        OnMouseOver, // calls when you hover over the button
        OnMouseOut, // calls when you are no longer hovering over the button
        OnPress, // calls when you hold down the mouse button 
        OnRelease, // calls when you release the mouse button
		OnDoubleClick, // calls when you double click the button
    }
}
