/*
 * A MonoBehaviour with only an empty constructor, so it adds no behaviour.
 */
using UnityEngine;

public class WorldBkgData : MonoBehaviour
{
	public WorldBkgData()
	{

	}
}
