using UnityEngine;

/// <summary>A sabotage bundle's button in the sabotage shop.</summary>
public class UISabotageBundleSelectButton : MonoBehaviour
{
	public UIButtonEx btnMyBtnEx;
}
