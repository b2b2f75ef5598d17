/*
 * Scrolls a MeshRenderer's main texture offset each frame while scrolling is playing and not
 * paused; pausing holds the offset without clearing the playing flag.
 */
using UnityEngine;

public class ScrollingTexture : MonoBehaviour 
{
	public Vector2 scrollDirection = new Vector2();
	public float scrollSpeed = 0;

	private Material _myMaterial = null;

	private bool _isScrolling = false;
	private bool _isPaused = false;

	private void Awake()
	{
		MeshRenderer mRenderer = this.gameObject.GetComponent<MeshRenderer>();
		// Reading .material gives this renderer its own material instance, which is why OnDestroy
		// destroys it.
		_myMaterial = mRenderer.material;
	}

	private void OnDestroy()
	{
		if (_myMaterial != null)
		{
			Destroy(_myMaterial);
		}
	}

	private void Update() 
	{
		if (_isPaused == false && _isScrolling == true)
		{
			// The offset moves by scrollDirection * scrollSpeed * 4 per second, e.g. direction
			// (1,0) with speed 0.5 adds 2 to x each second.
			_myMaterial.mainTextureOffset += (scrollDirection * scrollSpeed) * (Time.deltaTime * 4f);
		}
	}

	public void PlayScrolling()
	{
		_isScrolling = true;
	}

	public void StopScrolling()
	{
		_isScrolling = false;
	}

	public void PauseScrolling()
	{
		_isPaused = true;
	}

	public void UnpauseScrolling()
	{
		_isPaused = false;
	}
}
