/*
 * An actor tied to an owner: while the owner lives it chases its current target, and once the
 * owner is dead it falls back to the base idle behaviour.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Minion : Actor {
    #region Helper Variables
    public Actor owner = null;
    #endregion
    #region Core Methods
    /// <summary>
    /// Must be called before idling starts, since the idle behaviour reads owner without a null
    /// check.
    /// </summary>
    public virtual void InitializeMinion(Actor pOwner) {
        owner = pOwner;
    }
    protected override IEnumerator __IdleBehaviour() {
        if (owner.IsDead) {
            IEnumerator baseIdle = base.__IdleBehaviour();
            // Runs the base coroutine to completion inside this one by stepping it and forwarding
            // each value it yields.
            while (baseIdle.MoveNext()) {
                yield return baseIdle.Current;
            }
        } else if (TargetActor != null) {
            ChaseTarget();
        }
        yield return new WaitForEndOfFrame();
    }
    #endregion
}
