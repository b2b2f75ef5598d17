using UnityEngine;

public class DizzySparkles : BaseParticleEffect
{
    public ParticleSystem primarySystem;
    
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
        primarySystem.Play();
    }
    
    public override void Pause()
    {
        
    }
    
    public override void Stop()
    {
        if (primarySystem)
            primarySystem.Stop();
        
        StopCoroutine("__RunParticleEffect");
        transform.parent = null;
        _isPlaying = false;
    }
}
