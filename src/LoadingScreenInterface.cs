using System;
using UnityEngine;

[Serializable]
public class LoadingScreenInterface : MonoBehaviour {
	public UILabel lblPlayTip; // the play tip

	// Use this for initialization
	public void Initialize (string pLoadingTip) 
	{
		lblPlayTip.text = pLoadingTip;

	}
}
