/*
 * Component that holds a piece of equipment's data and has two public methods with empty bodies.
 */
using UnityEngine;

public class Equipment : MonoBehaviour {

	public BaseEquipmentData equipData;

	public void PlayRandomIdle()
	{

	}

	public void CanAttack()
	{

	}

}
