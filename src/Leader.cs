/*
 * An actor that binds its minions to itself and passes its new targets on to them.
 */
using UnityEngine;
using System.Collections.Generic;

public class Leader : Actor {
    #region Publix Variables
    public List<Minion> minions;
    #endregion
    #region Core Methods
    public override void Initialize(Gameplay pGameplay, ActorData pActorData) {
        // Minions are bound to this leader before the base initialization runs.
        for(int i = 0; i < minions.Count; i++) {
            minions[i].InitializeMinion(this);
        }
        base.Initialize(pGameplay, pActorData);
    }
    public override bool SetNewTarget(Actor pNewTarget, bool lockOn = false) {
        // A null target isn't passed on, so clearing the leader's target leaves minions on theirs;
        // minions never get lock-on.
        if (pNewTarget != null) {
            for (int i = 0; i < minions.Count; i++) {
                minions[i].SetNewTarget(pNewTarget, false);
            }
        }
        return base.SetNewTarget(pNewTarget, lockOn);
    }
    #endregion
}
