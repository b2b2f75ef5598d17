/*
 * Drives one or more Animators on a character as a group. Play, crossfade, pause, culling and
 * death calls apply to each non-null entry in animators. animators[0] is the reference for timing,
 * the walking check and attack completion. Initialize must run first, and FindAndInitAnimators
 * replaces the array with every Animator in the hierarchy.
 */
using System;
using UnityEngine;
using System.Collections;

public class ModelAnimationControl : MonoBehaviour
{
    public Animator[] animators;
    public bool canAttack = true;
    public float projSpawnDelayTime = 0;

    public static float CROSSFADE_TIME = 0.1f;
    public static int[] IDLE_CHANCES = { 5, 5, 5, 1 };

    private Animator _mainAnimator;
    public Animator MainAnimator { get { return _mainAnimator; } }

    private bool isIdleSequence;

    private int totalChances = 0;
    private int[] idArray;

    public void Initialize(Action pOnShootCallback = null)
    {
        // Seven slots, only the first filled. The rest stay null and are skipped until
        // FindAndInitAnimators swaps in a new array.
        animators = new Animator[7];
        _mainAnimator = GetComponent<Animator>();
        animators[0] = _mainAnimator;

        totalChances = 0;
        for (int i = 0; i < IDLE_CHANCES.Length; i++)
        {
            totalChances += IDLE_CHANCES[i];
        }

        // Weighted lookup table: with weights {5,5,5,1} it holds five 1s, five 2s, five 3s and one
        // 4, sixteen entries in all.
        idArray = new int[totalChances];
        int k = 0;
        for (int j = 0; j < IDLE_CHANCES.Length; j++)
        {
            for (int l = 0; l < IDLE_CHANCES[j]; l++)
            {
                idArray[k] = j + 1;
                k++;
            }
        }

        canAttack = true;
        projSpawnDelayTime = 0f;
    }

    public void ResetAnim()
    {
        foreach (Animator anim in animators)
        {
            if (anim == null)
                return;
        }
    }

    public void Walk()
    {
        ResetAnim();
        PlayCrossfadeAnim("Walk", true, "isWalking");
    }

    public void Idle(bool pPlaySequence = false)
    {
        foreach (Animator anim in animators)
        {
            if (anim == null)
                continue;

            // This runs once per non-null animator, and each PlayRandomIdle call crossfades all of
            // them.
            isIdleSequence = pPlaySequence;
            if (pPlaySequence)
                PlayRandomIdle();
            else
                StopCoroutine("IdleSequence");
        }
    }

    public void PlayRandomIdle()
    {
        // No idle starts while the main animator's isWalking flag is still true.
        if (animators[0].GetBool("isWalking")) return;

        // Integer Random.Range excludes its upper bound, so with a total of 16 this gives 1 to 15.
        int num = UnityEngine.Random.Range(1, totalChances);
        PlayCrossfadeAnim("Idle", false, null);
    }

    public void Win(bool pLoop)
    {
        Idle();
        PlayCrossfadeAnim("Win", pLoop, "isWinning");
    }

    public void Lose()
    {
        Idle();
    }

    public void PauseAnimation ()
    {
        foreach (Animator anim in animators)
        {
            if (anim == null)
                continue;

            anim.enabled = false;
        }
    }

    public void ResumeAnimation ()
    {
        foreach (Animator anim in animators)
        {
            if (anim == null)
                continue;

            anim.enabled = true;
        }
    }

    public void PlayAnim(string pAnimName, bool pLoop = false, string pParamName = null)
    {
        foreach (Animator anim in animators)
        {
            if (anim == null)
                continue;

            // Every animator starts at the main animator's current normalized time on layer 0,
            // which keeps the group in step.
            var normalizedTime = animators[0].GetCurrentAnimatorStateInfo(0).normalizedTime;

            if(pParamName != null)
                anim.SetBool(pParamName, true);

            anim.Play(pAnimName, 0, normalizedTime);

            // A non-looping call sets the parameter back to false within the same call, so only
            // looping calls leave it true.
            if (!pLoop)
            {
                if (pParamName != null)
                    anim.SetBool(pParamName, false);
            }
        }
    }

    public void PlayCrossfadeAnim(string pAnimName, bool pLoop = false, string pParamName = null, float pNormalizedTime = 0, float pCrossfadeTime = -1f)
    {
        // Any negative time, including the default -1, means CROSSFADE_TIME, 0.1 seconds.
        if (pCrossfadeTime < 0)
            pCrossfadeTime = CROSSFADE_TIME;

        foreach (Animator anim in animators)
        {
            if (anim == null)
                continue;

            if (pParamName != null)
                anim.SetBool(pParamName, true);

            // The state is looked up on layer 0. A missing state is logged and skipped, not
            // thrown.
            if(anim.HasState(0,Animator.StringToHash(pAnimName)))
                anim.CrossFade(pAnimName, pCrossfadeTime, -1, pNormalizedTime);
            else
                Debug.Log("Animation " + pAnimName + " does not exist in animator " + anim);

            if (!pLoop)
            {
                if (pParamName != null)
                    anim.SetBool(pParamName, false);
            }
        }
    }

    public void PlayAttackAnim(int pAttackIndex)
    {
        StartCoroutine(__PlayAttackAnim(pAttackIndex));
    }

    /// <summary>
    /// canAttack stays false while the main animator is in state "Attack" plus the index, checked
    /// each frame. For index 2 that is "Attack2".
    /// </summary>
    public IEnumerator __PlayAttackAnim(int pAttackIndex)
    {
        canAttack = false;
        foreach (Animator anim in animators)
        {
            if (anim == null)
                continue;

            anim.Play("Attack" + pAttackIndex);
        }
        // Play is applied on the animator's next update, so wait for it before checking the state.
        yield return null;
        yield return new WaitForEndOfFrame();
        while (animators[0].GetCurrentAnimatorStateInfo(0).IsName("Attack" + pAttackIndex))
        {
            yield return new WaitForEndOfFrame();
        }

        canAttack = true;

        yield break;
    }

    public void Death()
    {
        foreach (Animator anim in animators)
        {
            if (anim == null)
                continue;

            anim.Play("Death1");
        }
    }

    public void UpdateCullingMode(bool pAlwaysAnimate)
    {
        foreach (Animator anim in animators)
        {
            if (anim == null)
                continue;

            // CullUpdateTransforms lets Unity skip transform writes and IK while the renderers are
            // off screen.
            if (pAlwaysAnimate)
                anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            else
                anim.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
        }
    }

    /// <summary>
    /// Needs an Animator on this GameObject. GetComponentsInChildren also returns this object's own
    /// Animator. Animators without a controller borrow the main controller and avatar and always
    /// animate.
    /// </summary>
    public Animator[] FindAndInitAnimators()
    {
        Animator mainAnim = gameObject.GetComponent<Animator>();
        animators = gameObject.GetComponentsInChildren<Animator>();

        for (int i = 0; i < animators.Length; i++)
        {
            if (animators[i].runtimeAnimatorController == null)
            {
                animators[i].runtimeAnimatorController = mainAnim.runtimeAnimatorController;
                animators[i].avatar = mainAnim.avatar;
                animators[i].cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }
        }
        return animators;
    }
}
