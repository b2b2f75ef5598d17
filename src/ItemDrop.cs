/*
 * Handles a collectible resource drop. Initialize sets its type, amount, position and lifetime,
 * and Activate shows it. Touching a player-team Actor picks it up: this plays the collect effect,
 * sound and amount label, hands the drop to the current gameplay's loot, and deactivates it. The
 * lifetime coroutine deactivates it when its timer runs out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ItemDrop : MonoBehaviour {

	public ResourceType dropType;
	public int itemAmount;

	/// <summary>
	/// Shared by every drop. Initialize copies it into the timer, so a change affects only drops
	/// initialized afterwards.
	/// </summary>
	public static float LIFE_TIME = 10f;

	public bool isInited;

	private float _tmrExpire;
	private bool _isActive;

	public bool IsActive
	{
		get{
			return _isActive;
		}
	}

	public void OnCollisionEnter(Collision pCollision)
	{
		// Only an Actor on the hit collider that belongs to Team.Player picks the drop up; enemies
		// and other objects do nothing.
		Actor actor = pCollision.collider.GetComponent<Actor>();
		if( actor != null && actor.team == Team.Player )
			PickUp(actor);
	}

	public void Initialize(ResourceType pDropType, int pDropAmount, Vector3 pWorldPosition)
	{
		dropType = pDropType;
		itemAmount = pDropAmount;
		transform.position = pWorldPosition;

		isInited = true;

		_tmrExpire = LIFE_TIME;
	}

	public void Activate()
	{
		_isActive = true;
		this.gameObject.SetActive(true);
		StopCoroutine("__LifeCounter");
		StartCoroutine("__LifeCounter");
	}
	
	public void Deactivate()
	{
		_isActive = false; 
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		this.gameObject.SetActive(false);
	}

	public void PickUp(Actor pActor)
	{
		string strDropType = dropType.ToString();
		
		// The effect name comes from the enum name; for example, Gold loads Collect_Gold.
		ParticleManager.Instance.LoadParticleFromResources( "Collect_"+ strDropType, transform.position, LayerMask.NameToLayer("ItemDrop"), 0 );

		Singleton<AudioManager>.Instance.PlaySFXClip(GameManager.Instance.sfxContainer.GetClip("SFX_CoinCollect"), AudioPriority.Player, 0 );
		
		MenuManager.Instance.DisplayGenericFloatingLabel(itemAmount, Color.yellow, transform.position, 3f, 1.0f, (LayerMask)gameObject.layer);
		
		// The drop is handed over before Deactivate runs, while its type and amount are still set.
		if( GameManager.Instance.currentGameplay != null)
			GameManager.Instance.currentGameplay.AddLoot(this);

		Deactivate ();
	}

	IEnumerator __LifeCounter()
	{
		// Counts down by frame time and deactivates once the remaining time reaches zero or below.
		while(_tmrExpire > 0)
		{
			_tmrExpire -= Time.deltaTime;
			
			yield return new WaitForEndOfFrame();
		}

		Deactivate();
	}

}
