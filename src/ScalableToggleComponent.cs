/*
 * Enlarges a Toggle while it is on and shrinks it back when it is off, also changing sibling
 * order; Start applies the current state once so the first frame matches the toggle.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;



public class ScalableToggleComponent : MonoBehaviour
{
	public static Vector3 FOCUSED_SCALE = new Vector3(1.2f, 1.2f, 1.2f);
	public Transform childTransform;

	private void Start()
	{
		OnFocusChanged();
	}

	public void OnFocusChanged()
	{
		if (GetComponent<Toggle>().isOn == true)
		{
			// When on, it tweens to 1.2x over 0.1 s and moves childTransform, or this object if
			// none, to last among its siblings so the UI draws it on top.
			DG.Tweening.ShortcutExtensions.DOScale(this.transform, FOCUSED_SCALE, 0.1f);
			if (childTransform != null)
			{
				childTransform.SetAsLastSibling();
			} else {
				this.transform.SetAsLastSibling();
			}
		}
		else {
			DG.Tweening.ShortcutExtensions.DOScale(this.transform, Vector3.one, 0.1f);
			if (childTransform != null)
			{
				childTransform.SetAsFirstSibling();
			}
			else {
                this.transform.SetAsFirstSibling();
            }
		}

	}
}
