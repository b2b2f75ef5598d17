/*
 * A structure whose collectable flag drives whether the collect icon is shown; every
 * initialization starts it hidden.
 */
using UnityEngine;
using Utilities;

public class Generator : Structure {
    public Transform collectIconSpawnPoint;
    public RevGenData revGenData;
    protected bool canCollect = false;
    #region Properties
    public bool CanCollect {
        get { return canCollect; }
        // The setter also toggles the icon object, so set the property rather than the field to
        // keep the two in step.
        set {
            canCollect = value;
            collectIconSpawnPoint.gameObject.SetActive(value);
        }
    }
    #endregion
    public virtual void Initialize(Gameplay pGameplay, RevGenData pData) {
        base.Initialize(pGameplay, pData);
        CanCollect = false;
    }
}
