/*
 * Emits a flare burst for one frame, waits half the flare's maximum lifetime, then emits a
 * one-frame green burst. It shows a label that tracks the first green particle's position and
 * alpha until both emitters have no particles. It then hides the label and sets IsPlaying to
 * false. Initialize resets both emitters and hides the label for reuse.
 */
using UnityEngine;
using System.Collections;

public class GemConsume : BaseParticleEffect
{
    public ParticleEmitter primaryFlare;
    public ParticleEmitter greenSquare;
    
    public UILabel lblEnergySpent;
    
    public override void Initialize()
    {
        // make sure the particle system doesn't have any particles
        primaryFlare.particles = new Particle[] {};
        greenSquare.particles = new Particle[] {};
        
        primaryFlare.emit = false;
        greenSquare.emit = false;
        
        // make sure gameObject is visible (used when reusing components)
        gameObject.SetActive(true);
        lblEnergySpent.enabled = false;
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
        primaryFlare.emit = false;
        greenSquare.emit = false;
        
        StopCoroutine("__RunParticleEffect");
        _isPlaying = false;
    }
    
    IEnumerator __RunParticleEffect()
    {
        primaryFlare.emit = true;
        
        yield return new WaitForEndOfFrame();
        primaryFlare.emit = false;
        
        // If the flare's maxEnergy is 3 seconds, the green burst begins 1.5 seconds later.
        yield return new WaitForSeconds(primaryFlare.maxEnergy * 0.50f);
        greenSquare.emit = true;

        yield return new WaitForEndOfFrame();
        greenSquare.emit = false;
        lblEnergySpent.enabled = true;
        
        // Particle 0 must exist here, so the green burst needs to spawn at least one particle in
        // its single frame. The offset uses the label's own scale.
        lblEnergySpent.transform.position = new Vector3(
            (greenSquare.particles[0].position.x + lblEnergySpent.transform.localScale.x),
            (greenSquare.particles[0].position.y + lblEnergySpent.transform.localScale.y * 0.1f),
            (greenSquare.particles[0].position.z));
            
        // The loop ends only when both counts are zero. Label updates stop once the green
        // particles are gone, even if flare particles remain.
        while (greenSquare.particleCount > 0 || primaryFlare.particleCount > 0)
        {
            if (greenSquare.particleCount > 0)
            {
            lblEnergySpent.transform.position = new Vector3(
            (greenSquare.particles[0].position.x + lblEnergySpent.transform.localScale.x),
            (greenSquare.particles[0].position.y + lblEnergySpent.transform.localScale.y * 0.1f),
            (greenSquare.particles[0].position.z));
            
            // Only alpha comes from the particle, so the label keeps its own colour while fading
            // with the green square.
            lblEnergySpent.color = new Color(lblEnergySpent.color.r, lblEnergySpent.color.g, lblEnergySpent.color.b, greenSquare.particles[0].color.a);
            }
            yield return new WaitForEndOfFrame();
        }
        
        lblEnergySpent.enabled = false;
		
		// when done
		_isPlaying = false;
    }
}
