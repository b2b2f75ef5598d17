/*
 * Pairs a cash type with the sprite that represents it, set in the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class CashTypeImageAssociation
{
	public CashType type;

	public Sprite sprite;
}
