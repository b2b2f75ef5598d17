/*
 * Drives the username entry and account-restore panel. Input handlers filter the two text fields
 * into username and uniqueKey and enable the matching button, while button actions set request
 * flags that other code reads through the read-only properties. A new player's name is checked
 * with the swear-word filter before it is stored in the player data. Two display methods swap
 * between the welcome layout and the existing-player layout, and Cancel returns to welcome or pops
 * the panel depending on how the login layout was opened.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;

public class UsernameInterface : Panel
{
	private string username = string.Empty;
	private string uniqueKey = string.Empty;
	
	public InputField inputFieldName;
	public InputField inputFieldUniqueKey;
	public Image loadingIcon;
	public GameObject loginPanelGO;
	public GameObject newPlayerConfirmPanelGO;
	public TextMeshProUGUI supportNumber; 
	public TextMeshProUGUI usernameText;
	public Button btnNewPlayer;
	public Button btnExistingPlayer;
	public Button btnSignIn;
	public Button btnConfirmNewPlayer;
	public Button btnBack;
	
	/// <summary>
	/// These flags are set only by button actions and read through the properties below; nothing in
	/// this class clears them.
	/// </summary>
	private bool _isRequestingNewPlayer = false;
	private bool _isRequestingAccountRecovery = false;
	private bool _isNewPlayerConfirmed = false;
	private bool _allowReturnToWelcomeState = false;
	
	public override IEnumerator ScreenDidAppear()
	{
		yield return StartCoroutine(base.ScreenDidAppear());
		LocalyticsManager.TrackEvent(LocalyticsManager.EVENT_USERNAME_ENTRY_WINDOW);
	}

	public string UserName
	{	
		get
		{
			return username;
		}
	}
	
	public string SupportKey
	{	
		get
		{
			return uniqueKey;
		}
	}
	
	public bool IsRequestingNewPlayer
	{	
		get
		{
			return _isRequestingNewPlayer;
		}
	}
	
	public bool IsRequestingAccountRecovery
	{	
		get
		{
			return _isRequestingAccountRecovery;
		}
	}
	
	public bool IsNewPlayerConfirmed
	{	
		get
		{
			return _isNewPlayerConfirmed;
		}
	}
	
	public bool CanReturnToWelcome
	{	
		get
		{
			return _allowReturnToWelcomeState;
		}
	}
	
	public void BtnAction_NewPlayer()
	{
		// The filter gets a copy passed by ref, so any change it makes lands on the copy and
		// username keeps the filtered input.
		username = FilterInputField(inputFieldName);
		string _username = username;
		
		// Make sure the username entered isn't a swear word
		if (SwearWordsFilter.CheckForSwearWords(ref _username))
		{
			// If it is a swear word display the wrong username message
			MenuManager.Instance.DisplayWrongUsernameWindow();
		}
		else
		{
			// First make sure the user actually entered in a valid display name
			if (username.Length > 0)
			{
				// Assign the name
				GameManager.Instance.playerData.PlayerName = username;
				
				// Let everyone know the player was assigned a username
				GameManager.Instance.IsUsernameSelected = true;
				
				// The new-player flag is raised only for a clean, non-empty name, and the button
				// is disabled while the loading icon shows.
				btnNewPlayer.interactable = false;
	            loadingIcon.enabled = true;
				_isRequestingNewPlayer = true;
			}
		}
	}
	
	public void BtnAction_NewPlayerConfirm()
	{
		_isNewPlayerConfirmed = true;
	}
	
	public void BtnAction_ExistingPlayerRestoreAccount()
	{
		DisplayExistingPlayerLogin();
	}
	
	public void BtnAction_ExistingPlayerRestoreAccountConfirm()
	{
		// Sends the stored username and key as a restore request.
		PHPConnectManager.Instance.SendRequest_RestoreAccount(username, uniqueKey);
	}
	
	public void BtnAction_Cancel()
	{
		// Returns to the welcome layout only when the login layout was opened with returning
		// allowed; otherwise the panel is popped.
		if (_allowReturnToWelcomeState == true)
		{
			DisplayLoginWelcome();
		}
		else
		{
			PopScreen();
		}
	}
	
	public void BtnAction_ViewToS()
	{
        // Opens the terms-of-service page in the system browser.
        Application.OpenURL( "http://www.game-beta.example/#!terms-of-service/wl8bm" );
	}
	
    // Update is called once per frame
	void Update ()
	{
	    // While the name field has focus, the new player button is re-enabled every frame, even
	    // when the field is empty.
	    if (inputFieldName.isFocused)
		{
			btnNewPlayer.interactable = true;
		}
	}
	
	/// <summary>
	/// Stores the filtered name and enables the new player button only for non-empty text.
	/// </summary>
	public void OnChangeName(string pNewString)
	{
		username = FilterInputField(inputFieldName);
		
		if (pNewString.Length > 0)
		{
			btnNewPlayer.interactable = true;
		}
		else
		{
			btnNewPlayer.interactable = false;
		}
		
		if (pNewString == string.Empty)
		{
			btnNewPlayer.interactable = false;
		}
	}

	/// <summary>
	/// Stores the filtered key and enables sign-in only for non-empty text.
	/// </summary>
	public void OnChangePlayerUniqueKey( string pNewString )
	{
		uniqueKey = FilterInputField( inputFieldUniqueKey );
		
		if( pNewString.Length > 0 )
		{
			btnSignIn.interactable = true;
		}
		else       
		{
			btnSignIn.interactable = false;
		}
		
		if( pNewString == string.Empty )
		{
			btnSignIn.interactable = false;
		}
	}
	
	/// <summary>
	/// Each show starts with the loading icon hidden and the two welcome buttons non-interactable.
	/// </summary>
	public override void Show(bool pIsImmediate, int pLayer)
	{
	    base.Show(pIsImmediate, pLayer);
	    loadingIcon.enabled = false;
	    btnNewPlayer.interactable = false;
	    btnExistingPlayer.interactable = false;
	}
	
	public void DisplayLoginWelcome()
	{
	    btnNewPlayer.gameObject.SetActive( true );
	    btnExistingPlayer.gameObject.SetActive( true );
	    btnSignIn.gameObject.SetActive( false );
	    inputFieldUniqueKey.transform.parent.gameObject.SetActive( false );
	    btnBack.gameObject.SetActive( false );
	}
	
	/// <summary>
	/// Remembers whether Cancel may go back to the welcome layout before switching to the sign-in
	/// controls.
	/// </summary>
	public void DisplayExistingPlayerLogin( bool pAllowReturnToWelcomeState = true )
	{
		_allowReturnToWelcomeState = pAllowReturnToWelcomeState;
	    btnNewPlayer.gameObject.SetActive( false );
	    btnExistingPlayer.gameObject.SetActive( false );
	    btnSignIn.gameObject.SetActive( true );
	    inputFieldUniqueKey.transform.parent.gameObject.SetActive( true );
	    btnBack.gameObject.SetActive( true );
	}

	public void DisplayNewPlayerConfirm( string pSupportNumber, string pUsername )
	{
		newPlayerConfirmPanelGO.SetActive( true );
		loginPanelGO.SetActive( false );
		supportNumber.text = pSupportNumber;
		usernameText.text = pUsername;
	}

	/// <summary>
	/// Removes every occurrence of each delimiter string from the field's text, in list order, so
	/// the stored value contains none of them.
	/// </summary>
	private string FilterInputField( InputField pInputField )
	{
		string str = pInputField.text;

        for( int i = 0; i < PHPConnectManager.DELIMITERS.Length; i++ )
        {
            str = str.Replace( PHPConnectManager.DELIMITERS[i], string.Empty );
        }

		return str;
	}
}
