/*
 * Shows a character's mugshot on this object's Image and fully shows or hides its filled images.
 * UpdateWithCharacterData re-reads the components itself, so it works before Start runs, while
 * ShowCrosses and HideCrosses use the cached list, which also includes this object's own Image.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HeroPortrait : MonoBehaviour
{
	Image __imageComponent;
	
	List<Image> __subImageComponents = new List<Image>();
	
	void Start()
	{
		__imageComponent = this.gameObject.GetComponent<Image>();
		
		__subImageComponents = new List<Image>(this.gameObject.GetComponentsInChildren<Image>());
	}
	
	public void UpdateWithCharacterData( CharacterData characterData )
	{
		if( characterData == null ) return;
		
		__imageComponent = this.gameObject.GetComponent<Image>();
		
		__subImageComponents = new List<Image>(this.gameObject.GetComponentsInChildren<Image>());
		
		// Spaces are stripped from the internal name, so "Red Knight" looks up
		// "Mugshot_RedKnight".
		__imageComponent.sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_"+characterData.internalName.Replace(" ",string.Empty));
	}
	
	public void ShowCrosses()
	{
		for( int i = 0; i < __subImageComponents.Count; i++ )
		{
			Image subImage = __subImageComponents[i];
			
			// Only Filled images are touched.
			if( subImage.type != Image.Type.Filled ) continue;
			
			subImage.fillAmount = 1f;
		}
	}
	
	public void HideCrosses()
	{
		for( int i = 0; i < __subImageComponents.Count; i++ )
		{
			Image subImage = __subImageComponents[i];
			
			if( subImage.type != Image.Type.Filled ) continue;
			
			subImage.fillAmount = 0f;
		}
	}
}
