/*
 * Hides elementToHide on each left mouse press and force-clicks triggerButton on each release,
 * wherever the pointer is.
 */
using UnityEngine;

public class RoundTutorialHeroDragListener : MonoBehaviour
{
	public UIButtonMessageEx triggerButton;
	public GameObject elementToHide;

	private void 
		Update()
	{
		if( Input.GetMouseButtonDown( 0 ) )
		{
			elementToHide.SetActive( false );
		}

		if( Input.GetMouseButtonUp( 0 ) )
		{
			triggerButton.ForceClick();
		}
	}
}
