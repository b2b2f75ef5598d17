/*
 * Tags a scene object with the castle edit mode that applies inside it.
 */
using UnityEngine;

public class CastleBuilderEditModeBounds : MonoBehaviour
{
	public CastleEditModeType modeWithinBounds;
}
