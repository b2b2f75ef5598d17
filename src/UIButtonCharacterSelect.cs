/*
 * Tracks one character model shown for the selection button: SetCharacter records the model, and
 * UnloadCharacter destroys it and frees unused assets.
 */
using UnityEngine;

public class UIButtonCharacterSelect : MonoBehaviour 
{
	public Transform charSpawnPoint;
	public Vector3 charSpawnSize = new Vector3(0.025f,0.025f,0.025f);

	private GameObject _curCharModel;

	private bool _isCharLoaded = false;

	public bool IsCharacterLoaded
	{
		get
		{
			// Unity's object-to-bool test is false once the model is destroyed, so this reads
			// false even while the flag is still true.
			return _isCharLoaded && _curCharModel;
		}
	}

    public void Initialize()
	{
		_isCharLoaded = false;
	}

	public void LoadCharacter(CharacterData pCharData)
	{
	}

	public void SetCharacter(BaseCharacter pChar)
	{
        _curCharModel = pChar.gameObject;
		_isCharLoaded = true;
	}

	//World is hidden behind UI so we can destroy
	public void UnloadCharacter()
	{
		GameObject.Destroy(_curCharModel);
		Resources.UnloadUnusedAssets();
		_isCharLoaded = false;
	}
}
