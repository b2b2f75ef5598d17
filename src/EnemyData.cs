/*
 * Serializable record of one enemy's stats: name, description, and combat values for health,
 * damage, range, attack speed and move speed, all starting empty or zero.
 */
using System;

[Serializable]
public class EnemyData
{
	public String name;
	public String desc;
	public float health;
	public float damage;
	public float range;
	public float attackSpeed;
	public float moveSpeed;

	// --------------------------------------
	// MARK: - Constructor
	// --------------------------------------

	public EnemyData ()
	{
        name = String.Empty; //e.g. "enemy_babyBlue"
        desc = String.Empty;
		health = 0.0f;
		damage = 0.0f;
		range = 0.0f;
		attackSpeed = 0.0f;
		moveSpeed = 0.0f;
	}
}
