/*
 * Base class for pooled particle effects. Subclasses override the empty lifecycle methods and keep
 * _isPlaying current, and they may move toward the transform given to SetTargetTransform.
 */
using UnityEngine;

public class BaseParticleEffect : MonoBehaviour
{
    protected bool _isPlaying = false;
    public bool IsPlaying { get { return _isPlaying; } }
    
    protected Transform _targetTrans;

	protected bool _isFollowTargetSet = false;
	
    public virtual void Initialize()
    {
    }
    public virtual void Deactivate()
    {
    }
    public virtual void Play()
    {
    }
    public virtual void Pause()
    {
    }
    public virtual void Stop()
    {
    }
    
    public void SetTargetTransform(Transform pTransform) { _targetTrans = pTransform; }
}
