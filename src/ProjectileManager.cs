/*
 * Holds one projectile pool per distinct projectile prefab used by the actors in a battle, and
 * serves projectiles from them by prefab name. Initialize rebuilds the pools from empty.
 * CreateProjectile finds the pool with the matching name and takes a free projectile from it.
 * Pause and resume are forwarded to every pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class ProjectileManager : MonoBehaviour {
    private static ProjectileManager _instance = null;

    public List<ProjectilePool> projectilePoolsList;

    /// <summary>
    /// Names of prefabs already pooled, so each name gets one pool even when many actors share the
    /// prefab.
    /// </summary>
    public List<string> projectilePoolsNamesAlreadyCreated;

    #region Properties
    /// <summary>
    /// Found lazily with FindObjectOfType and cached; it logs a message and returns null when the
    /// scene has none.
    /// </summary>
    public static ProjectileManager Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(ProjectileManager)) as ProjectileManager;

                if (_instance == null) {
                    Debug.Log("Could not locate a ProjectileManager object. You must have exactly one ProjectileManager in the scene.");
                }
            }
            return _instance;
        }
    }
    #endregion

    public void Initialize(List<Actor> pEnemyActors, List<Actor> playerActors) {
        // Both lists are replaced, so each call starts from empty pools.
        projectilePoolsList = new List<ProjectilePool>();
        projectilePoolsNamesAlreadyCreated = new List<string>();

        // Enemies are pooled first, then players, and actors without a projectile prefab are
        // skipped. Two different prefabs with the same name share the pool of whichever came
        // first.
        for (int i = 0; i < pEnemyActors.Count; i++) {
            if (pEnemyActors[i].currentWeaponProjectilePrefab != null && !projectilePoolsNamesAlreadyCreated.Contains(pEnemyActors[i].currentWeaponProjectilePrefab.name)) {
                ProjectilePool projectilePool = new ProjectilePool(pEnemyActors[i].currentWeaponProjectilePrefab);
                projectilePoolsList.Add(projectilePool);

                projectilePoolsNamesAlreadyCreated.Add(projectilePool.projectileName);
            }
        }

        for (int i = 0; i < playerActors.Count; i++) {

            if (playerActors[i].currentWeaponProjectilePrefab != null && !projectilePoolsNamesAlreadyCreated.Contains(playerActors[i].currentWeaponProjectilePrefab.name)) {
                ProjectilePool projectilePool = new ProjectilePool(playerActors[i].currentWeaponProjectilePrefab);
                projectilePoolsList.Add(projectilePool);

                projectilePoolsNamesAlreadyCreated.Add(projectilePool.projectileName);
            }

        }
    }

    public Projectile CreateProjectile(string pProjectileName) {
        Projectile projectile = null;
        bool hasFound = false;
        for (int i = 0; i < projectilePoolsList.Count; i++) {
            // Names must match exactly, and the first matching pool wins.
            if (projectilePoolsList[i].projectileName == pProjectileName) {
                projectile = projectilePoolsList[i].GetProjectile();
                hasFound = true;
                break;
            }
        }
        // An unknown name logs an error and returns null, so callers must handle null.
        if (!hasFound) {
            Debug.LogError("No Projectile named " + pProjectileName + " was found in the projectile pools.");
            projectile = null;
        }

        return projectile;
    }

    public void PauseProjectiles() {
        for (int i = 0; i < projectilePoolsList.Count; i++) {
            projectilePoolsList[i].PauseProjectiles();
        }
    }
    public void ResumeProjectiles() {
        for (int i = 0; i < projectilePoolsList.Count; i++) {
            projectilePoolsList[i].ResumeProjectiles();
        }
    }
}
