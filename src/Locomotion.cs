/*
 * Feeds movement and attack-speed values to several animators that share the same parameters. The
 * parameter hashes are built once in the constructor. SetAnimators must be called before
 * Initialize or Do.
 */
using UnityEngine;

[System.Serializable]
public class Locomotion {
    private int _speedID;
    private int _angularSpeedID;
    private int _directionID;
    private int _attackSpeedID;
    private Animator[] animators = null;

    public float _speedDampTime = 0.1f;
    public float _anguarSpeedDampTime = 0.25f;
    public float _directionResponseTime = 0.2f;

    #region Constructors
    public Locomotion() {
        _speedID = Animator.StringToHash("Speed");
        _angularSpeedID = Animator.StringToHash("AngularSpeed");
        _directionID = Animator.StringToHash("Direction");
        _attackSpeedID = Animator.StringToHash("AttackSpeed");
    }

    public void SetAnimators(Animator[] pAnimators) {
        this.animators = pAnimators;
    }
    #endregion

    public void Initialize(float pAttackSpeed) {
        foreach (Animator anim in animators) {
            if (anim != null)
            {
                // Attack speed is written at 80 percent, so 1.5 becomes 1.2.
                anim.SetFloat(_attackSpeedID, pAttackSpeed * 0.8f);
            }
        }
    }
    public void Do(float pSpeed, float pDirection) {
        // Only the first animator's base layer decides the damping, and unlike the others that
        // entry is read without a null check.
        AnimatorStateInfo currentState = animators[0].GetCurrentAnimatorStateInfo(0);
        bool inTransition = animators[0].IsInTransition(0);

        bool isIdling = currentState.IsName("Idle");
        bool isWalking = currentState.IsName("Walk");

        // There is no speed damping while idling, so starting to move is immediate; turning is
        // damped only while walking or in a transition.
        float speedDampTime = isIdling ? 0.0f : _speedDampTime;
        float angularSpeedDampTime = isWalking || inTransition ? _anguarSpeedDampTime : 0.0f;
        // Direction divided by response time: 0.5 with the default 0.2 gives an angular speed of
        // 2.5.
        float angularSpeed = pDirection / _directionResponseTime;

        foreach (Animator anim in animators) {
            if (anim != null)
            {
                anim.SetFloat(_speedID, pSpeed, speedDampTime, Time.deltaTime);
                anim.SetFloat(_angularSpeedID, angularSpeed, angularSpeedDampTime, Time.deltaTime);
            }
        }
    }
}
