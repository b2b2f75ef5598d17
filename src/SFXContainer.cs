using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;

/// <summary>
/// Holds all AudioClip used by our SFX and assigns the name and id of the 
/// clip to be used from within our buildings, dragon objects, weapons-related and/or other stuff
/// </summary>
[Serializable]
public class SFXContainer
{
	public List<AudioClip> audioClipList;

	public SFXContainer()
	{

	}

	/// <summary>
	/// Triggers the SFX, based on the name of the AudioClip
	/// </summary>
	/// <param name="pClipName">P clip name.</param>
	public void PlayClip(string pClipName)
	{
        AudioClip newClip = GetClip(pClipName);

        if (newClip != null)
        {
            Singleton<AudioManager>.Instance.PlaySFXClip(newClip, AudioPriority.Player, 0f, false);
        }
	}

	
	public AudioClip GetClip(string pClipName)
    {
        AudioClip newClip = audioClipList.Find(element => element.name == pClipName);

        return newClip;
    }
}
