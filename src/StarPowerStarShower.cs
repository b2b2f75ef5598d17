/*
 * Runs three legacy emitters together for two seconds, then turns them off and waits frame by
 * frame until none of them has particles left. After that, IsPlaying turns false. Initialize
 * empties and silences all three emitters, and Stop silences them and halts the sequence by name.
 */
using UnityEngine;
using System.Collections;

public class StarPowerStarShower : BaseParticleEffect
{
    public ParticleEmitter floatingLightEmitter;
    public ParticleEmitter swirlingStarEmitter;
	public ParticleEmitter groundAuraEmitter;
	
    public override void Initialize()
    {
        // make sure the particle system doesn't have any particles
        floatingLightEmitter.particles = new Particle[] {};
        swirlingStarEmitter.particles = new Particle[] {};
		groundAuraEmitter.particles = new Particle[] {};
		
        // Emission is turned off as well as the particles cleared, so a reused instance stays
        // empty until Play.
        floatingLightEmitter.emit = false;
        swirlingStarEmitter.emit = false;
		groundAuraEmitter.emit = false;
		
        // make sure gameObject is visible (used when reusing components)
        gameObject.SetActive(true);
    }
    
    public override void Deactivate()
    {
        Initialize();
        gameObject.SetActive(false);
    }
    
    public override void Play()
    {
        _isPlaying = true;
        StartCoroutine("__RunParticleEffect");
    }
    
    public override void Pause()
    {
        
    }
    
    public override void Stop()
    {
        floatingLightEmitter.emit = false;
        swirlingStarEmitter.emit = false;
		groundAuraEmitter.emit = false;
		
        StopCoroutine("__RunParticleEffect");
        _isPlaying = false;
    }
    
    IEnumerator __RunParticleEffect()
    {
		// start lights emitting
        floatingLightEmitter.emit = true;
		swirlingStarEmitter.emit = true;
		groundAuraEmitter.emit = true;
		
		// emit for a certain amount of time
		yield return new WaitForSeconds(2.0f);
		
		// stop emitting
		floatingLightEmitter.emit = false;
		swirlingStarEmitter.emit = false;
		groundAuraEmitter.emit = false;
		
		bool allParticlesKilled = false;
		// Each pass checks all three counts and waits a frame if any emitter still has particles.
		// An emitter whose particles live 3 seconds keeps the effect playing about 3 seconds past
		// the two-second emission.
		while (!allParticlesKilled)
		{
			if (floatingLightEmitter.particleCount == 0 && swirlingStarEmitter.particleCount == 0 && groundAuraEmitter.particleCount == 0)
			{
				allParticlesKilled = true;
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}	
		}
		
		// when done
		_isPlaying = false;
   }
}
