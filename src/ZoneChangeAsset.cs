/*
 * Component that only holds a public target zone ID, with no logic.
 */
using UnityEngine;

public class ZoneChangeAsset : MonoBehaviour {

    public int targetZoneID;
}
