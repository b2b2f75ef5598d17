/*
 * Holds one character slot in a selection screen: labels and icons for the character, an
 * empty-slot flag, and a 3D model that grows in and shrinks out with HOTween. Loading and
 * unloading run as coroutines that guard each other through _isLoading and _isUnloading, so a new
 * model is not set up while the old one is still being removed. SetCharacter takes a ready model,
 * scales it up to CHAR_SPAWN_SIZE and then calls the load callback.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class UICharacterSelectDisplay : MonoBehaviour
{
	/// <summary>
	/// The scale the model is tweened up to when shown. It is static, so every slot shares it.
	/// </summary>
	public static Vector3 CHAR_SPAWN_SIZE = new Vector3( 0.75f, 0.75f, 0.75f );
	
	public UILabel				lblCharName = null;
	public UILabel				lblRecruited = null;
	public UILabel				lblClassType = null;
	public UISprite				icoClassType = null;
	public UISprite				icoBestAgainst = null;
	public GameObject			modelSpawnPoint = null;
	
	[HideInInspector]
	public ClassType			classType;
	
	[HideInInspector]
	public int					modelRank;
	
	bool						_isEmpty;
	bool						_isModelShowing = false;
	
	UIButtonMessageEx			_myBtnMsg = null;
	BaseCharacter				_myCharacter;
	CharacterData				_myCharData;
	System.Action				_onCharLoadCallback;
	
	bool						_isLoading = false;
	bool						_isUnloading = false;
	
	// ============================================
	// PROPERTIES
	// --------------------------------------------
	public bool IsEmpty
	{
		get { return _isEmpty; }
	}
	
	public CharacterData MyCharacterData
	{
		get { return _myCharData; }
	}
	
	// ============================================
	// INITIALIZE
	// --------------------------------------------
	public void Initialize( CharacterData pCharData, System.Action pOnNewPanelCharLoad )
	{
		
	}
	
	// ============================================
	// SHOW / HIDE
	// --------------------------------------------
	public void Show()
	{
		// SetActiveRecursively switches this object and all its children together.
		gameObject.SetActiveRecursively( true );
	}
	
	public void Hide()
	{
		gameObject.SetActiveRecursively( false );
	}
	
	// ============================================
	// LOAD MODEL
	// --------------------------------------------
	public void LoadModel( CharacterData pCharData )
	{
		// Empty slots never load a model.
		if( _isEmpty )
			return;	
	
		StartCoroutine( __LoadModel( pCharData ) );
	}
	
	IEnumerator __LoadModel( CharacterData pCharData )
	{
		// Waits frame by frame until any unload in progress has finished, then marks a load as
		// running so that a later unload waits in turn.
		while( _isUnloading )
		{
			yield return new WaitForEndOfFrame();
		}

		_isLoading = true;
	}
	
	// ============================================
	// SET CHARACTER
	// --------------------------------------------
	public void SetCharacter( BaseCharacter pChar )
	{
		StartCoroutine( __SetCharacter( pChar ) );
	}
	
	IEnumerator __SetCharacter( BaseCharacter pChar )
	{
		_myCharacter = pChar;
		_isModelShowing = true;
		
		// The model grows to CHAR_SPAWN_SIZE over 0.15 seconds. The callback and the end of
		// loading come only after the tween completes.
		yield return StartCoroutine( HOTween.To( _myCharacter.transform, 0.15f, new TweenParms().Prop( "localScale", CHAR_SPAWN_SIZE ) ).WaitForCompletion() );
		
		_onCharLoadCallback();
		
		_isLoading = false;
	}
	
	// ============================================
	// UNLOAD MODEL
	// --------------------------------------------
	public void UnloadModel()
	{
		StartCoroutine( __UnloadModel() );	
	}
	
	IEnumerator __UnloadModel()
	{
		// Waits for any load to end before removing the model.
		while( _isLoading )
		{
			yield return new WaitForEndOfFrame();
		}
		
		_isUnloading = true;

		if( _myCharacter != null )
		{
			// Detached before shrinking so it no longer moves with the slot. It shrinks to a
			// near-zero scale over 0.15 seconds and is then destroyed.
			_myCharacter.transform.parent = null;
			
			yield return StartCoroutine( HOTween.To( _myCharacter.transform, 0.15f, new TweenParms().Prop( "localScale", Vector3.one * 0.0001f ) ).WaitForCompletion() );
			
			GameObject destroyObj = _myCharacter.gameObject;
			_myCharacter = null;
			
			Destroy( destroyObj );
			// Frees assets that are no longer referenced once the model is gone, then waits one
			// frame before allowing loads again.
			Resources.UnloadUnusedAssets();

			yield return new WaitForEndOfFrame();
		}
		
		_isUnloading = false;
		_isModelShowing = false;
	}
	
	// ============================================
	// TURN ON/OFF EMPTY STATE
	// --------------------------------------------
	public void SetAsEmpty( bool pIsEmpty )
	{
		// Also turns the button relay off for empty slots, so they send nothing when pressed.
		_isEmpty = pIsEmpty;
		_myBtnMsg.enabled = !pIsEmpty;
	}
	
	public void SetRecruitState( RecruitState pRecruitState, bool pIsPartyMember )
	{
		
	}
}
