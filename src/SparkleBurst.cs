/*
 * Plays one particle system through once and reports through IsPlaying when no particles are left.
 * Initialize and Deactivate clear and stop the system so a pooled instance restarts empty.
 */
using UnityEngine;
using System.Collections;

public class SparkleBurst : BaseParticleEffect
{
    public ParticleSystem primarySystem;
	public Color sparkleColor;
    
    public override void Initialize()
    {
        // make sure the particle system doesn't have any particles
        primarySystem.Clear();
        primarySystem.Stop();
        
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
        if (primarySystem)
            primarySystem.Stop();
        
        // The coroutine stops before its final line can run, so _isPlaying is reset explicitly.
        StopCoroutine("__RunParticleEffect");
        _isPlaying = false;
    }
    
    IEnumerator __RunParticleEffect()
    {
        primarySystem.Play();

        // After Play, the coroutine waits one frame before polling IsAlive, then checks it every
        // frame until it returns false.
        yield return new WaitForEndOfFrame();
        while (primarySystem.IsAlive())
            yield return new WaitForEndOfFrame();
        
		// when done
		_isPlaying = false;
		
    }
}
