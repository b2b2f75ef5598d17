/*
 * Runs the step-by-step tutorials. StartTutorial picks the prefab array for a tutorial type. Each
 * step becomes a TutorialPanel, shown either at once or after the top menu screen changes to the
 * screen it is linked to. A panel reports back through StepComplete, which dismisses it and
 * advances the step index, or through StepFailed, which ends the whole tutorial; running past the
 * last prefab also ends it through StepFailed. Completion flags live in the GameManager's player
 * data, and Initialize must run first so the manager survives scene loads and hears screen change
 * events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialManager : Singleton<TutorialManager> {
	/// <summary>
	/// Initialize compares this with the saved version; any saved version other than this one
	/// causes every tutorial to be marked complete and the save to be stamped with this number.
	/// </summary>
	public const int TUTORIAL_VERSION_NUMBER = 2;
	public static Vector3 CASTLE_OBJECT_SPAWN_POSITION = new Vector3(-5, 0, 1.5f);
	public static float REV_GEN_SCROLL_RECT_OFFSET = 0.2f;
	public static int INVENTORY_CHARACTER_ID = 1;
	/// <summary>
	/// When true, StartTutorial does nothing for any type.
	/// </summary>
	public bool disableAllTutorials = false;
	private List<TutorialPanel> allTutorialPanels = new List<TutorialPanel>();
	public TutorialPanel[] singlePlayerTutorialPrefabs;
	public TutorialPanel[] inventoryTutorialPrefabs;
	public TutorialPanel[] mapEditorTutorialPrefabs;
    public TutorialPanel[] healingMapEditorToolTipPrefabs;
	public TutorialPanel[] healingMetaMapToolTipPrefabs;
	[HideInInspector] public bool lastGameLoss = false;
	/// <summary>
	/// Prefab array of the running tutorial, indexed by currentStepNumber; null once EndTutorial
	/// has run.
	/// </summary>
	private TutorialPanel[] currentTutorialPrefabs;
	private bool isTutorialActive = false;
	private TutorialType currentTutorialType = TutorialType.none;
	private int currentStepNumber = 0;
	private TutorialPanel currentTutorialPanel = null;
	private bool isWaitingForTransition = false;
	/// <summary>
	/// Holds a waiting type while a step waits for its linked screen; OnTopMostScreenChanged only
	/// acts when this is not DontWait.
	/// </summary>
	private TutorialTransitionType currentTransitionType;
	////////////////////////////////////////////////////////
	/// INIITALIZATION
	///////////////////////////////////////////////////////
	public void Initialize() {
		DontDestroyOnLoad(gameObject);
		if(Singleton<GameManager>.Instance.playerData.TutorialVersionNumber != TutorialManager.TUTORIAL_VERSION_NUMBER) {
			SetAllTutorialsToCompleted();
		}
		isTutorialActive = false;
		// Steps that wait on a screen transition depend on this subscription; OnDestroy removes
		// it.
		Singleton<GameEventManager>.Instance.Subscribe(GameEventType.TopMostScreenChanged, OnTopMostScreenChanged);
	}

	/// <summary>
	/// Re-arms the single player, inventory and map editor tutorials and stamps the current
	/// version; the healing tool tip flag is set to complete, so a reset does not replay it.
	/// </summary>
	public void ResetTutorialCompletion( )
	{
		Singleton<GameManager>.Instance.playerData.TutorialVersionNumber = TUTORIAL_VERSION_NUMBER;
		Singleton<GameManager>.Instance.playerData.SinglePlayerTutorialComplete = false;
		Singleton<GameManager>.Instance.playerData.InventoryTutorialComplete = false;
		Singleton<GameManager>.Instance.playerData.MapEditorTutorialComplete = false;
		Singleton<GameManager>.Instance.playerData.HealingToolTipComplete = true;
	}

	public void SetAllTutorialsToCompleted()
	{
		Singleton<GameManager>.Instance.playerData.TutorialVersionNumber = TUTORIAL_VERSION_NUMBER;
		Singleton<GameManager>.Instance.playerData.SinglePlayerTutorialComplete = true;
		Singleton<GameManager>.Instance.playerData.InventoryTutorialComplete = true;
		Singleton<GameManager>.Instance.playerData.MapEditorTutorialComplete = true;
		Singleton<GameManager>.Instance.playerData.HealingToolTipComplete = true;
	}

	private void OnDestroy() {
		// Make Sure we're not accessing an instance on OnDestroy And GameManager is gone already. Occasionally This occurs infrequently. 
		if( Singleton<GameEventManager>.Instance != null )
			Singleton<GameEventManager>.Instance.Unsubscribe(GameEventType.TopMostScreenChanged, OnTopMostScreenChanged);
	}

	////////////////////////////////////////////////////////
	/// GETTERS / SETTERS
	///////////////////////////////////////////////////////
	public void StartTutorial(TutorialType tutorialType) {
		// The tutorial is marked complete right after its first step is activated, so quitting
		// part way does not let a later call start it again.
		if(!disableAllTutorials && !isTutorialActive && !HasCompletedTutorial(tutorialType)) {
			Debug.LogFormat("Starting {0} Tutorial", tutorialType);
			isTutorialActive = true;
			currentTutorialType = tutorialType;
			currentTutorialPrefabs = GetTutorialPanels(tutorialType);
			currentStepNumber = 0;
			ActivateCurrentTutorialStep();
			SetCompletedTutorial(tutorialType);
		}
	}

	/// <summary>
	/// This runs on failure and on normal completion alike, so the tutorial ends up marked complete
	/// either way. Resetting the transition type drops any pending wait, so a later screen change
	/// cannot revive the step.
	/// </summary>
	public void EndTutorial() {
		Debug.LogFormat("Ending {0} Tutorial on step {1}", currentTutorialType, currentStepNumber);
		SetCompletedTutorial(currentTutorialType);
		currentTutorialPanel = null;
		currentStepNumber = 0;
		currentTutorialPrefabs = null;
		currentTransitionType = TutorialTransitionType.DontWait;
		isTutorialActive = false;
		Singleton<GameEventManager>.Instance.Broadcast(GameEventType.TutorialEnded, null);
	}

	/// <summary>
	/// True only when a tutorial is running and it is of the given type.
	/// </summary>
	public bool IsTutorialActive(TutorialType tutorialType) {
		return currentTutorialType == tutorialType ? isTutorialActive : false;
	}

	public bool IsTutorialActive() {
		return isTutorialActive;
	}

	public void AddTutorialPanel(TutorialPanel tutorialPanel) {
		allTutorialPanels.Add(tutorialPanel);
	}

	/// <summary>
	/// Both healing tool tip types read one shared flag, so finishing either counts as finishing
	/// both. Types without a case, such as none, count as not completed.
	/// </summary>
	public bool HasCompletedTutorial(TutorialType tutorialType) {
		switch(tutorialType) {
			case TutorialType.Inventory:
				return Singleton<GameManager>.Instance.playerData.InventoryTutorialComplete;
			case TutorialType.SinglePlayer:
				return Singleton<GameManager>.Instance.playerData.SinglePlayerTutorialComplete;
			case TutorialType.MapEditor:
				return Singleton<GameManager>.Instance.playerData.MapEditorTutorialComplete;
			case TutorialType.HealingMapEditorToolTip:
				return Singleton<GameManager>.Instance.playerData.HealingToolTipComplete;
			case TutorialType.HealingMetaMapToolTip:
				return Singleton<GameManager>.Instance.playerData.HealingToolTipComplete;
			default:
				return false;
		}
	}

	private void SetCompletedTutorial(TutorialType tutorialType) {
		switch(tutorialType) {
			case TutorialType.Inventory:
				Singleton<GameManager>.Instance.playerData.InventoryTutorialComplete = true;
				break;
			case TutorialType.SinglePlayer:
				Singleton<GameManager>.Instance.playerData.SinglePlayerTutorialComplete = true;
				break;
			case TutorialType.MapEditor:
				Singleton<GameManager>.Instance.playerData.MapEditorTutorialComplete = true;
				break;
            case TutorialType.HealingMapEditorToolTip:
				Singleton<GameManager>.Instance.playerData.HealingToolTipComplete = true;
                break;
			case TutorialType.HealingMetaMapToolTip:
				Singleton<GameManager>.Instance.playerData.HealingToolTipComplete = true;
				break;
		}
	}

	/// <summary>
	/// Types without a case get null, which makes ActivateCurrentTutorialStep end the tutorial
	/// straight away.
	/// </summary>
	private TutorialPanel[] GetTutorialPanels(TutorialType tutorialType) {
		switch(tutorialType) {
			case TutorialType.Inventory:
				return inventoryTutorialPrefabs;
			case TutorialType.SinglePlayer:
				return singlePlayerTutorialPrefabs;
			case TutorialType.MapEditor:
				return mapEditorTutorialPrefabs;
            case TutorialType.HealingMapEditorToolTip:
                return healingMapEditorToolTipPrefabs;
			case TutorialType.HealingMetaMapToolTip:
				return healingMetaMapToolTipPrefabs;
			default:
				return null;
		}
	}

	////////////////////////////////////////////////////////
	/// STEPPING THROUGH THE TUTORIAL
	///////////////////////////////////////////////////////
	public void StepComplete(TutorialPanel tutorialPanel) {
		// track stepping exit
		string eventName = LocalyticsManager.EVENT_TUTORIAL_COMPLETED;
        Dictionary<string, string> eventDict = new Dictionary<string, string>();
		// Unity appends "(Clone)" to instantiated objects, so a panel object named "X(Clone)" is
		// reported as "X".
		eventDict.Add("tutorial_name", tutorialPanel.gameObject.name.Replace("(Clone)", string.Empty));
		eventDict.Add("tutorial_version", TutorialManager.TUTORIAL_VERSION_NUMBER.ToString() );
        LocalyticsManager.TrackEvent(eventName, eventDict, true);

		// The dismissal is a coroutine holding its own reference, so the old panel animates out
		// while the next step is activated at once; clearing the field does not stop it.
		StartCoroutine(DismissTutorialPanel(currentTutorialPanel));
		currentTutorialPanel = null;
		// Advancing past the last prefab ends the tutorial through StepFailed; with three prefabs,
		// finishing step 2 moves to index 3, which is out of range.
		currentStepNumber++;
		ActivateCurrentTutorialStep();
	}

	public void StepFailed(TutorialPanel tutorialPanel) {
		// Internal callers pass null because by then no panel is on screen or it has already been
		// destroyed.
		if(tutorialPanel != null) {			
			StartCoroutine(DismissTutorialPanel(currentTutorialPanel));
			currentTutorialPanel = null;
		}
		EndTutorial();
	}

	private void ActivateCurrentTutorialStep() {
		if(	currentTutorialPrefabs == null || currentStepNumber >= currentTutorialPrefabs.Length ) 
		{
			StepFailed(null);
			return;
		}

		TutorialPanel tutorialPanelPrefab = currentTutorialPrefabs[currentStepNumber];

		if(tutorialPanelPrefab == null) {
			StepFailed(null);
			return;
		}

		// A step shows at once when its linkedPanel plus "(Clone)" names the current top screen
		// and that screen is active. Otherwise a waiting step records its transition type and
		// waits for OnTopMostScreenChanged, while a DontWait step is shown anyway over whatever
		// screen is up.
		if (tutorialPanelPrefab.GetComponent<TutorialPanel>().linkedPanel + "(Clone)" == Singleton<MenuManager>.Instance.TopMostScreen.gameObject.name 
			&& Singleton<MenuManager>.Instance.TopMostScreen.gameObject.activeInHierarchy) {
			InstantiateTutorialStep(tutorialPanelPrefab);
		} else if(tutorialPanelPrefab.tutorialTransitionType != TutorialTransitionType.DontWait) {
			currentTransitionType = tutorialPanelPrefab.tutorialTransitionType;
			Debug.Log("Waiting for transition");
		} else {
			InstantiateTutorialStep(tutorialPanelPrefab);
		}

	}

	public void OnTopMostScreenChanged(GameEventData gameEventData) {
		if(!isTutorialActive || currentTransitionType == TutorialTransitionType.DontWait) {
			return;
		}

		Panel topMostPanel = Singleton<MenuManager>.Instance.TopMostScreen;
		Debug.Log("Transition Happened");
		Debug.Log(topMostPanel);

		TutorialPanel tutorialPanelPrefab = currentTutorialPrefabs[currentStepNumber];
		// A mismatch ends the tutorial under WaitForOneTransition, since only one screen change is
		// allowed; any other waiting type keeps waiting through unrelated screens.
		if(tutorialPanelPrefab.GetComponent<TutorialPanel>().linkedPanel + "(Clone)" != topMostPanel.gameObject.name) {
			if(currentTransitionType == TutorialTransitionType.WaitForOneTransition) {
				StepFailed(null);
			}
			return;
		}

		InstantiateTutorialStep(tutorialPanelPrefab);
		// Cleared so later screen changes do not instantiate the same step a second time.
		currentTransitionType = TutorialTransitionType.DontWait;

	}

	private void InstantiateTutorialStep(TutorialPanel tutorialPanelPrefab) {
        // Spawned at the origin; DisplayTutorialPanel later reparents it under the UI spawn root.
        GameObject tutorialPanelObject = (GameObject)Instantiate(tutorialPanelPrefab.gameObject, Vector3.zero, Quaternion.identity);
		currentTutorialPanel = tutorialPanelObject.GetComponent<TutorialPanel>();
        currentTutorialPanel.Initialize();
		// A panel that refuses to start is destroyed before it is ever shown, and the tutorial
		// ends.
		if(!currentTutorialPanel.StartStep()) {
            Destroy(currentTutorialPanel.gameObject);
			StepFailed(null);
			return;
		}
		StartCoroutine(DisplayTutorialPanel(currentTutorialPanel));
	}

	/// <summary>
	/// Returns the first object registered under linkName in any TutorialUILinker on or beneath the
	/// named panel, or null when the panel or the link is missing.
	/// </summary>
	public static GameObject FindTutorialLinkGameObject(string panelName, string linkName) {
		Panel panel = FindPanel(panelName);
		if(panel == null) {
			return null;
		}
		TutorialUILinker[] tutorialLinkers = panel.gameObject.GetComponentsInChildren<TutorialUILinker>();
		if(tutorialLinkers == null) {
			return null;
		}
		for(int i = 0; i < tutorialLinkers.Length; i++) {
			GameObject linkedGameObject = tutorialLinkers[i].FindTutorialGameObject(linkName);
			if(linkedGameObject != null) {
				return linkedGameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Gives default(T), which is null for reference types, when the link object is missing;
	/// otherwise it returns whatever GetComponent finds.
	/// </summary>
	public static T FindTutorialLinkComponent<T>(string panelName, string linkName) {
		GameObject linkGameObject = FindTutorialLinkGameObject(panelName, linkName);
		if(linkGameObject == null) {
			return default(T);
		}
		T linkComponent = linkGameObject.GetComponent<T>();
		return linkComponent;
	}


	/// <summary>
	/// Panels are matched by their instantiated name, so "X" matches an object named "X(Clone)".
	/// FindObjectsOfType only returns active objects, and the first match wins.
	/// </summary>
	public static Panel FindPanel(string panelName) {
		panelName += "(Clone)";
		Panel[] panels = FindObjectsOfType<Panel>();
		foreach(Panel panel in panels) {
			if(panel.gameObject.name == panelName) {
				return panel;
			}
		}

		return null;
	}

	private IEnumerator DisplayTutorialPanel(TutorialPanel panel) {
		// Parenting under the UI spawn root and moving to the last sibling draws the panel above
		// the other UI before the appear hooks run in order.
		panel.gameObject.transform.parent = Singleton<MenuManager>.Instance.uiPanelSpawnRoot.transform;
        panel.transform.SetAsLastSibling();
		panel.gameObject.SetActive(true);

		yield return StartCoroutine(panel.ScreenWillAppear());
		yield return StartCoroutine(panel.ScreenDidAppear());
	}

	private IEnumerator DismissTutorialPanel(TutorialPanel panel) {
		yield return StartCoroutine(panel.ScreenWillDisappear());
		yield return StartCoroutine(panel.ScreenDidDisappear());

		// The object is deactivated and destroyed only after both disappear hooks have finished.
		panel.gameObject.SetActive(false);
		Destroy(panel.gameObject);
	}

	/// <summary>
	/// Returns TRUE if the healing tool tip is possible and has not been completed yet.
	/// </summary>
	public bool CanStartHealingToolTip() {
		// Both checks read the same shared healing flag.
		if(HasCompletedTutorial(TutorialType.HealingMetaMapToolTip) || HasCompletedTutorial(TutorialType.HealingMapEditorToolTip)) {
			return false;
		}

		Singleton<GameManager>.Instance.UpdateHeroRecruitStates(); // Need to update recruit states for first time in case data has just been downloaded, viz. on first launch right after a purchase

		// The tool tip is possible only when some visible character is in the Recovering state.
		CharacterData recoveringChar = Singleton<DataManager>.Instance._playerCharDataList.Find(x => !x.isHidden && x.charState == RecruitState.Recovering);

		return recoveringChar != null;
	}
}
