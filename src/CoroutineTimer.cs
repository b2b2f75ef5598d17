using UnityEngine;
using System.Collections;

/// <summary>
/// A one-shot timer that runs its wait as a coroutine on a borrowed MonoBehaviour and raises
/// OnTimerEvent when the wait ends. Start does nothing while a run is pending, and Stop cancels a
/// pending run.
/// </summary>
class CoroutineTimer
{
    MonoBehaviour _parentBehaviour;

    float _waitTimeSeconds = 60.0f;

    IEnumerator _runTimerCoroutine;
    public delegate void TimerEvent();
    /// <summary>
    /// The empty default handler lets the event be raised without a null check, even when nothing
    /// has subscribed.
    /// </summary>
    public event TimerEvent OnTimerEvent = delegate { };




    public CoroutineTimer(MonoBehaviour pBehaviour, float pWaitTimeSeconds)
    {
        _parentBehaviour = pBehaviour;
        _waitTimeSeconds = pWaitTimeSeconds;
    }

    public void Start()
    {
        if (_runTimerCoroutine == null)
        {
            _runTimerCoroutine = _RunTimer();
            _parentBehaviour.StartCoroutine(_runTimerCoroutine);
        }

    }

    public void Stop()
    {
        if (_runTimerCoroutine != null)
        {
            _parentBehaviour.StopCoroutine(_runTimerCoroutine);
            _runTimerCoroutine = null;
        }
    }

    IEnumerator _RunTimer()
    {
        yield return new WaitForSeconds(_waitTimeSeconds);
        // The reference is cleared before the event is raised, so a handler can call Start to
        // rearm the timer.
        _runTimerCoroutine = null;

        OnTimerEvent();
    }


}
