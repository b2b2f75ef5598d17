/*
 * Turns on a legacy emitter for a single frame, then waits until particleCount is zero before
 * setting IsPlaying to false. Initialize empties and silences the emitter and shows the object for
 * reuse.
 */
using UnityEngine;
using System.Collections;

public class StarExplosion : BaseParticleEffect
{
    public ParticleEmitter primaryEmitter;
    
    public override void Initialize()
    {
        // make sure the particle system doesn't have any particles
        primaryEmitter.particles = new Particle[] {};
        primaryEmitter.emit = false;
        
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
        primaryEmitter.emit = false;
        
        StopCoroutine("__RunParticleEffect");
        _isPlaying = false;
    }
    
    IEnumerator __RunParticleEffect()
    {
		primaryEmitter.emit = true;
        
        // Emission is on for just this one frame, so the explosion contains only what the emitter
        // spawns during it.
        yield return new WaitForEndOfFrame();
        
        primaryEmitter.emit = false;
        // If the particles live 1.5 seconds, IsPlaying stays true for about 1.5 seconds after the
        // burst.
        while (primaryEmitter.particleCount > 0)
            yield return new WaitForEndOfFrame();
		
        // when done
        _isPlaying = false;
    }
}
