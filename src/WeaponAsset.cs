/*
 * Holds a reference to the projectile object tied to a weapon.
 */
using UnityEngine;
using ExtensionMethods;

public class WeaponAsset : MonoBehaviour 
{
	public GameObject projectile;
}
