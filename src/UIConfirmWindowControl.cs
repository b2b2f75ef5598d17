/*
 * Drives a confirmation dialog shown as a menu screen. Setters fill the title, message, button
 * text, currency icon and cost, and SetCallbackFunctions stores accept and cancel callbacks with
 * their parameters. _isComplete ensures only one outcome fires: accepting sets it before any
 * callback runs, and closing calls the cancel callback only if nothing was completed. When
 * IsCloseOnAccept is true, the default set in Awake, the accept callback runs after MenuManager
 * pops the screen.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;

public class UIConfirmWindowControl : Panel 
{
	public delegate void ConfirmWindowCallback( object pUserData );
	public delegate void WindowClosed();
	public delegate void AcceptClicked();
	
	/// <summary>
	/// Starts with an empty handler so it can be raised without a null check.
	/// </summary>
	public event UIConfirmWindowControl.AcceptClicked OnAcceptClicked = delegate(){};
	
	public event UIConfirmWindowControl.WindowClosed OnWindowClosed;
	
	public TextMeshProUGUI lblTitle			    = null;
	public TextMeshProUGUI lblMessage			= null;
	public TextMeshProUGUI lblButtonText	    = null;
	public Button		btnAccept				    = null;
	public Image		icoCashType					= null; // UISprite
	public TextMeshProUGUI lblCashCost			= null;
	
	public NarrativeModelControl narAnimControl = null;
	
	ConfirmWindowCallback 		_acceptCallback;
	ConfirmWindowCallback 		_cancelCallback;

	object 				_acceptParam;
	object 				_cancelParam;

	bool 					_isComplete;
	
	public bool IsComplete
	{
		get{ return _isComplete; }
		set{ _isComplete = value; }
	}
	
	public bool IsCloseOnAccept
	{
		get;
		set;
	}
	
	public void BtnAction_Accept()
	{
		// A second accept press, or one after the window was cancelled, does nothing.
		if( _isComplete )
			return;
		_isComplete = true;

		ConfirmWindowCallback tempCallback = _acceptCallback;
		object _tempData = _acceptParam;
		
		if( IsCloseOnAccept )
			Singleton<MenuManager>.Instance.PopScreen( () => { if (tempCallback!=null)                             		tempCallback( _tempData ); }, true );
		else
			if (tempCallback!=null) 															_acceptCallback( _tempData );
		
		// Raised on every first accept, whether or not the window closes.
		OnAcceptClicked();
	}
	
	public void BtnAction_Close()
	{		
		PopScreen();
	}
	
	/// <summary>
	/// Raises OnWindowClosed before the base disappear routine runs.
	/// </summary>
	public override IEnumerator ScreenWillDisappear ()
	{
		if (OnWindowClosed !=null)
			OnWindowClosed();
		
		yield return base.ScreenWillDisappear();
	}
	
	public override void PopScreen()
	{			
		base.PopScreen();
		
		// Runs the cancel callback at most once, and only if the window was not already accepted
		// or closed.
		if( _isComplete )
			return;
		
		if( _cancelCallback != null )
			_cancelCallback( _cancelParam );

		_isComplete = true;	
	}
	
	/// <summary>
	/// Dialogs close on accept unless a caller turns IsCloseOnAccept off after this runs.
	/// </summary>
	new public void Awake()
    {
		IsCloseOnAccept = true;
	}

    new public void Start()
	{
		if( Application.isPlaying && narAnimControl != null )
		{
			narAnimControl.Initialize();
			narAnimControl.PlayAnimation( "Gesture" );
		}
	}
	
	public void SetTitleText( string pTitle )
	{
		lblTitle.text = pTitle;
	}
	
	public void SetMessageText( string pMessage )
	{
		lblMessage.text = pMessage;
	}
	
	public void SetButtonText( string pBtnText )
	{
		// An empty string keeps the existing button text.
		if( pBtnText != string.Empty )
			lblButtonText.text = pBtnText;
	}
	
	public void SetCashType( string pCashTypeName)
	{
		// Maps currency names to sprite suffixes, so "Diamonds" loads "Icon_HardCash" and "Cash"
		// loads "Icon_SoftCash". Other names are used as they are, and an empty name hides the
		// icon.
		if( pCashTypeName == "Diamonds" ) pCashTypeName = "HardCash";
		if( pCashTypeName == "Cash" ) pCashTypeName = "SoftCash";

		if( pCashTypeName != string.Empty )
			icoCashType.sprite = Singleton<SpriteUtils>.Instance.GetGeneralSprite( "Icon_" + pCashTypeName );
		else
			icoCashType.gameObject.SetActive(false);
	}
	
	public void SetCashCost( int pCashAmount )
	{
		// A cost of 250 shows as "x250"; zero or a negative amount hides the label.
		if( pCashAmount > 0 )
			lblCashCost.text = "x" + pCashAmount.ToString();
		else
			lblCashCost.gameObject.SetActive(false);
	}
	
	public void SetCallbackFunctions( ConfirmWindowCallback pAcceptCallback, object pAcceptParam, ConfirmWindowCallback pCancelCallback, object pCancelParam, bool pShowAcceptButton = true )
	{
		_acceptCallback = pAcceptCallback;
		_cancelCallback = pCancelCallback;
		
		_acceptParam = pAcceptParam;
		_cancelParam = pCancelParam;

		// Hiding the accept button here is one-way: passing true later does not show it again.
		if( !pShowAcceptButton && btnAccept != null )
		{
			btnAccept.gameObject.SetActive(false);
		}
	}
}
