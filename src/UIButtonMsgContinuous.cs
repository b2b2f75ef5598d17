/*
 * Relays press state to another object. Each NGUI press change while the component is enabled
 * calls functionName through SendMessage with an int: 1 when pressed and 0 when released. This
 * lets the receiver act for as long as the button is held. The enabled state follows the Collider
 * and picks the sprite name; hover, click and double-click do nothing.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary> Sends a message to the remote object when something happens. </summary>
public class UIButtonMsgContinuous : MonoBehaviour
{
	#region membervars

	public string normalSprite;
	public string disabledSprite;
	public GameObject target;
	public string functionName;
	public bool includeChildren = false;

	bool mStarted = false;
	bool mHighlighted = false;
    UISprite uiSprite;

	#endregion

	#region properties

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

			// Only a real change of state refreshes the sprite.
			if (col.enabled != value)
			{
				col.enabled = value;
                UpdateImage();
			}
		}
	}
    #endregion

	void Start () 
	{ 
		mStarted = true;
        if( uiSprite == null )
            uiSprite = GetComponentInChildren<UISprite>();
        UpdateImage();
	}

	void OnEnable () 
	{
		if (mStarted && mHighlighted) 
			OnHover(UICamera.IsHighlighted(gameObject));

		UpdateImage();
	}

	void OnHover (bool isOver)
	{

	}

	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			Send(isPressed);
		}
	}

	void OnClick () 
	{
		
	}

	void OnDoubleClick () 
	{

	}

	// loads and sets the button with the corresponding state image
	void UpdateImage()
	{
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

	/// <summary>
	/// Called on both press and release. With includeChildren the target and each active descendant
	/// receive the value. An unset target falls back to this object and stays set to it.
	/// </summary>
	void Send ( bool pIsPressed )
	{
		if (string.IsNullOrEmpty(functionName)) return;
		
        if( target == null ) target = gameObject;

		int pParam = 0;
		pParam = ( pIsPressed )? 1 : 0;

		if (includeChildren)
		{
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
