/*
 * Holds references to two edit-mode bound markers, one for object placement and one for room
 * placement, and a field for a callback that takes a CastleEditModeType.
 */
using UnityEngine;
using System;

public class CastleBuilderEditModeListener : MonoBehaviour
{
	public CastleBuilderEditModeBounds objPlacementBounds;
	public CastleBuilderEditModeBounds roomPlacementBounds;

	Action<CastleEditModeType> _onEditModeSwitch;

	public void OnTriggerEnter(Collider pCollider)
	{
	}

	public void SetOnModeSwitchCallback(Action<CastleEditModeType> pCallback)
	{
	}
}
