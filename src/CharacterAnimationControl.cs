/*
 * Component exposing one public Animator field; it defines no behaviour itself.
 */
using UnityEngine;

public class CharacterAnimationControl : MonoBehaviour {

	public Animator myAnimator;	// Saved in the inspector
}
