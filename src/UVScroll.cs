/*
 * Scrolls the main texture's offset at a fixed speed per axis while isScrolling is set.
 */
using UnityEngine;

public class UVScroll : MonoBehaviour
{
	private Renderer _myRenderer;

	[Space(10)]
	public bool isScrolling = true;
	public float xScrollSpeed = -0.01f;
	public float yScrollSpeed = -0.01f;

	// Use this for initialization
	void Start ()
	{
		_myRenderer = GetComponent<Renderer>();
	}

	void OnDestroy ()
	{
		if(_myRenderer != null)
			Destroy(_myRenderer.material);
	}

	// Update is called once per frame
	void Update ()
	{
		float time = Time.time;

		if(isScrolling)
		{
			// The offset comes from total elapsed time, not a running sum. At -0.01 and 50 seconds
			// it is (-0.5, -0.5).
			_myRenderer.material.SetTextureOffset("_MainTex", new Vector2( time * xScrollSpeed, time * yScrollSpeed));
		}
	}
}
