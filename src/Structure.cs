/*
 * A passive actor that, on death, plays its death animation and leaves either rubble or, for the
 * castle heart, a particle burst. Half a second later it reports an enemy death to the gameplay,
 * or destroys itself if it is not an enemy.
 */
using UnityEngine;
using System.Collections;

public class Structure : Actor {
    public GameObject rubblePrefab;
    private GameObject __rubbleInstance;

    #region Initialization
    public override void Initialize(Gameplay pGameplay, ActorData pData) {
        myActorData = pData.ReturnCopy();
        base.Initialize(pGameplay, pData);
        UpdateTotalStats();

        // Set after the base call, and again after Activate, so the structure stays passive
        // whatever the base methods assigned.
        unitType = UnitType.PassiveStructure;
    }

    public void OnDestroy() {
        // Rubble is removed along with the structure; the castle heart never creates rubble.
        if (__rubbleInstance != null && myActorData.actorType != ActorType.CastleHeart) {
            Destroy(__rubbleInstance);
        }
    }

    public override void Activate() {
        base.Activate();
        unitType = UnitType.PassiveStructure;
    }
    #endregion
    protected override IEnumerator __OnDeath() {

        if (animControl != null) {
            animControl.PlayCrossfadeAnim("Death");
        }
        if (myActorData.actorType == ActorType.CastleHeart) {
            GameObject particlePrefab = Resources.Load("Particles/EnemyDeath/BuildingDeathParticle-CastleHeart") as GameObject;
            if(particlePrefab != null) {
                GameObject partInst = Instantiate(particlePrefab, this.transform.position, Quaternion.identity) as GameObject;
            }
        } else {
            __rubbleInstance = Instantiate(rubblePrefab, this.transform.position, Quaternion.identity) as GameObject;
            // Rubble gets a fixed 270-degree x rotation rather than the structure's own
            // orientation.
            __rubbleInstance.transform.localEulerAngles = new Vector3(270, 0, 0);
        }
        // The half-second wait gives the death animation and effects time to play before the
        // structure is reported or removed.
        yield return new WaitForSeconds(0.5f);
        // Without a gameplay reference nothing more happens, and enemy structures are left for
        // EnemyDied rather than destroyed here.
        if (_gameplay != null) {
            if (team == Team.Enemy) {
                _gameplay.EnemyDied(this);
            } else {
                Destroy(gameObject);
            }
        }
    }
}
