/*
 * Plays two legacy emitters in sequence. The diamond emitter emits for one frame, then the effect
 * waits until every diamond particle has died. The red flare emitter then emits for one frame, and
 * the effect waits until those particles die before IsPlaying turns false. Initialize empties and
 * silences both emitters for reuse.
 */
using UnityEngine;
using System.Collections;

public class DiamondVortexExplosion : BaseParticleEffect
{
    public ParticleEmitter diamondEmitter;
    public ParticleEmitter redFlareEmitter;
	
    public override void Initialize()
    {
        // make sure the particle system doesn't have any particles
        diamondEmitter.particles = new Particle[] {};
        redFlareEmitter.particles = new Particle[] {};
        
        diamondEmitter.emit = false;
        redFlareEmitter.emit = false;
        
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
        diamondEmitter.emit = false;
        redFlareEmitter.emit = false;
        
        StopCoroutine("__RunParticleEffect");
        _isPlaying = false;
    }
    
    IEnumerator __RunParticleEffect()
    {
        diamondEmitter.emit = true;
        
        // Emission stays on for one frame only, so the burst holds only what the emitter spawns
        // during that frame.
        yield return new WaitForEndOfFrame();
        
        diamondEmitter.emit = false;
        // The flare waits for particleCount to reach zero. If diamond particles live 2 seconds,
        // the flare starts about 2 seconds after the burst.
        while(diamondEmitter.particleCount > 0)
            yield return new WaitForEndOfFrame();
        
        redFlareEmitter.emit = true;
        
        yield return new WaitForEndOfFrame();
        
        redFlareEmitter.emit = false;
        while(redFlareEmitter.particleCount > 0)
            yield return new WaitForEndOfFrame();

        // when done
        _isPlaying = false;
    }
}
