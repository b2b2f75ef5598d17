/*
 * Each frame picks a sprite-sheet cell from elapsed time and writes its column and row to this
 * renderer's own material instance.
 */
using UnityEngine;

public class TextureAtlasAnimation : MonoBehaviour
{
	private Renderer _myRenderer;

	[Space(10)]
	public float fps = 6f;
	public int gridWidth = 3;
	public int gridHeight = 3;

	// Use this for initialization
	void Start ()
	{
		_myRenderer = GetComponent<Renderer>();

		_myRenderer.material.SetInt("_GridWidth", gridWidth);
		_myRenderer.material.SetInt("_GridHeight", gridHeight);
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

		float xPos = (Mathf.Floor(time * fps) % gridWidth);
		// Frame n = floor(time*fps). The column is n mod gridWidth and the row counts down from gridHeight - 1.
		// At fps 6, width 3, height 3 and 1.0s: n=6, column 0, row 2-(2 mod 3)=0.
		float yPos = (gridHeight - 1f) - (Mathf.Floor((time * fps) / gridWidth) % gridHeight);

		_myRenderer.material.SetFloat("_xGridOffset", xPos);
		_myRenderer.material.SetFloat("_yGridOffset", yPos);
	}
}
