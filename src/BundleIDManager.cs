/*
 * Holds the Android and iOS store identifiers as inspector strings; it runs in edit mode as well,
 * and its Awake is empty.
 */
using UnityEngine;

/// <summary>
/// this is added as an execute in editor so that the MVC frameworks gets the bundle Id without the rootMVC scene being loaded
/// </summary>
[ExecuteInEditMode]
public class BundleIDManager : MonoBehaviour
{
	public string androidBundleID = "com.examplestudio.android.heroesandvillains";
	public string iosBundleID = "com.examplestudio.heroesandvillains";

	void Awake()
	{
	}
}
