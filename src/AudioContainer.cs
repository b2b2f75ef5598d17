/*
 * Inspector-assigned clips sit in public fields for other scripts; unassigned ones stay null.
 */
using UnityEngine;

public class AudioContainer : MonoBehaviour
{
	public AudioClip sfxClickGeneric;
	public AudioClip sfxPositiveFeedback;
	/// <summary>
	///  For attempts to use a deactivated character.
	/// </summary>
	public AudioClip sfxCharacterNotReady;
}
