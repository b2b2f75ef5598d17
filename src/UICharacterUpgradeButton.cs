/*
 * Manages a character preview on an upgrade button. It asks MenuManager to load a model for the
 * current player's data, keeps the model it is handed, destroys it on unload, and marks the button
 * empty or filled. Initialize must run first, since it caches the UIButtonMessageEx that
 * SetAsEmpty turns on and off.
 */
using UnityEngine;

public class UICharacterUpgradeButton : MonoBehaviour
{
	public Vector3	modelSpawnSize = new Vector3( 0.025f, 0.025f, 0.025f );

	public GameObject		modelSpawnPoint = null;

	bool					_isEmpty = false;
	bool					_isModelShowing = false;
	
	UIButtonMessageEx		_myBtnMsg = null;
	BaseCharacter			_myCharObj = null;

	
	public bool IsEmpty
	{
		get { return _isEmpty; }
	}
	
	// ======================================
	// INITIALIZE
	// --------------------------------------
	public void Initialize()
	{
		_isEmpty = true;
		_isModelShowing = false;
	
		_myBtnMsg = gameObject.GetComponent<UIButtonMessageEx>();

		Show();
	}
	
	// ======================================
	// SHOW / HIDE
	// --------------------------------------
	public void Show()
	{
		gameObject.SetActiveRecursively( true );
	}
	
	public void Hide()
	{
		gameObject.SetActiveRecursively( false );
	}
	
	// ======================================
	// LOAD CHARACTER
	// --------------------------------------
	public void LoadCharacter( CharacterData pCharData )
	{
		if( _isEmpty )
			return;
		
		// Loads at the spawn size with no rotation and passes SetCharacter to receive the
		// model. Empty buttons skip loading.
		Singleton<MenuManager>.Instance.LoadPreviewCharacter( Singleton<GameManager>.Instance.playerData, pCharData, Quaternion.identity, modelSpawnSize, SetCharacter );
	}
	
	public void SetCharacter( BaseCharacter pChar )
	{
		_myCharObj = pChar;
		_isModelShowing = true;
	}
	
	public void UnloadCharacter()
	{		
		// Destroyed at once, with no shrink tween. The reference is cleared first so the button no
		// longer holds it.
		if( _myCharObj != null )
		{
			GameObject destroyObj = _myCharObj.gameObject;
			_myCharObj = null;
			
			Destroy( destroyObj );
		}
		
		_isModelShowing = false;
	}
	
	// ======================================
	// SET AS EMPTY
	// --------------------------------------
	public void SetAsEmpty( bool pIsEmpty )
	{
		// An empty button also stops relaying presses.
		_isEmpty = pIsEmpty;
		_myBtnMsg.enabled = !pIsEmpty;
	}
}
