/*
 * Maps link names set in the Inspector to scene objects, so tutorial code can find UI targets by
 * name; TutorialManager.FindTutorialLinkGameObject queries each linker under a panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TutorialUILinker : MonoBehaviour {
	[System.Serializable]
	public struct TutorialLink {
		public string linkName;
		public GameObject gameObject;
	}

	public TutorialLink[] tutorialLinks;
	private Dictionary<string, GameObject> tutorialLinkDictionary = new Dictionary<string, GameObject>();

	private void Awake() {
		foreach(TutorialLink tutoriallink in tutorialLinks) {
			// Dictionary.Add throws on a repeated linkName, so each name must be unique within one
			// linker.
			tutorialLinkDictionary.Add(tutoriallink.linkName, tutoriallink.gameObject);
		}
	}

	public GameObject FindTutorialGameObject(string linkName) {
		if(tutorialLinkDictionary.ContainsKey(linkName)) {
			return tutorialLinkDictionary[linkName];
		}
		return null;
	}
}
