/*
 * Event payload that carries one flag saying whether to play audio and particle effects.
 */
using UnityEngine;

public class ResourceGameEventData : GameEventData
{
	public bool playAudioAndParticleEffect;

	public ResourceGameEventData(bool pPlayAudioAndParticleEffect) {
		playAudioAndParticleEffect = pPlayAudioAndParticleEffect;
	}
}
