/*
 * Each time the object is enabled, restarts its Animator's current state at a random normalized
 * time between 0 and 1, or at nonRandomStartTime.
 */
using UnityEngine;

public class AnimationStartFrame : MonoBehaviour
{
    public bool chooseRandomTime = true;
    public float nonRandomStartTime;

    Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void OnEnable()
    {
        if (animator != null)
        {
            if (chooseRandomTime)
                animator.Play(string.Empty, -1, UnityEngine.Random.Range(0f, 1f));
            else
                animator.Play(string.Empty, -1, nonRandomStartTime);
        }
    }
}
