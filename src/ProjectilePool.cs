/*
 * Reusable instances of one projectile prefab, keyed by the prefab's name. Five instances are made
 * up front, and GetProjectile claims a free one by setting isActive. More are instantiated when
 * none is free. Pause and resume freeze each instance's rigidbody and restore its velocity by list
 * position.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ProjectilePool {
    public static int DEFAULT_NUMBER_OF_PROJECTILE_INSTANCES = 5;
    public string projectileName;

    private GameObject projectilePrefab;
    private List<Projectile> projectilesList;

    private List<Vector3> projectilesVelocityVectors;

    #region Constructors
    public ProjectilePool(GameObject pProjectileGO) {

        this.projectilePrefab = pProjectileGO;
        this.projectileName = projectilePrefab.name;

        projectilesList = new List<Projectile>();

        for (int i = 0; i < DEFAULT_NUMBER_OF_PROJECTILE_INSTANCES; i++) {
            CreateProjectile();
        }

        projectilesVelocityVectors = new List<Vector3>();
    }
    #endregion


    /// <summary>
    /// The prefab must carry a Projectile component, because the method returns the last list
    /// entry, which is the new instance only when it was added.
    /// </summary>
    public Projectile CreateProjectile() {
        // Instances are placed at the origin with no parent; Initialize hides them until they are
        // launched.
        GameObject go = Object.Instantiate(projectilePrefab, Vector3.zero, Quaternion.identity) as GameObject;
        Projectile proj = go.GetComponent<Projectile>();
        if (proj != null) {
            proj.Initialize();
            projectilesList.Add(proj);
        }

        return projectilesList[projectilesList.Count - 1];
    }
    public Projectile GetProjectile() {
        Projectile proj = null;
        bool hasFound = false;
        for (int i = 0; i < projectilesList.Count; i++) {
            if (!projectilesList[i].isActive) {
                hasFound = true;
                proj = projectilesList[i];
                // Marked active at once so a second request before launch can't get the same
                // instance.
                projectilesList[i].isActive = true;
                break;
            }
        }
        if (!hasFound) {
            Debug.LogError("No available projectile, creating one");
            proj = CreateProjectile();
            proj.isActive = true;
        }

        return proj;
    }

    public void PauseProjectiles() {
        // Velocities are saved in list order, so index i belongs to projectile i; inactive
        // projectiles are saved and frozen too.
        projectilesVelocityVectors = new List<Vector3>();
        for (int i = 0; i < projectilesList.Count; i++) {
            projectilesVelocityVectors.Add(projectilesList[i].GetComponent<Rigidbody>().velocity);
            projectilesList[i].GetComponent<Rigidbody>().isKinematic = true;
        }
    }
    public void ResumeProjectiles() {
        for (int i = 0; i < projectilesList.Count; i++) {
            projectilesList[i].GetComponent<Rigidbody>().isKinematic = false;
            // Projectiles added after the last pause have no saved velocity and only become
            // non-kinematic.
            if (projectilesVelocityVectors.Count - 1 >= i) {
                projectilesList[i].GetComponent<Rigidbody>().velocity = projectilesVelocityVectors[i];
            }
            
        }
    }
}
