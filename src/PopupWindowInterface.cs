using UnityEngine;

public class PopupWindowInterface : MonoBehaviour
{
    public void BtnAction_CloseWindow()
    {
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
