/*
 * Drives a scripted in-round tutorial of MAX_TUTORIAL_STEPS steps, loading one UI panel at a time
 * from Resources under "Tutorial_Part2_Step" plus the step index. Panel buttons are pointed at
 * this object, so a press calls BtnAction_OnTutorialButtonPress, which advances the step. After
 * the last step the round is started through GameRoundControl and this object destroys itself. A
 * failed attempt can show a fail panel for three seconds and then reload the current step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialRoundControl : MonoBehaviour {
	public static int MAX_TUTORIAL_STEPS = 3;
	public delegate bool ButtonCallback();

	//-- Vars
	private GameObject _curTutorialPanel;
	private int _curTutorialStep;
	private GameObject[] _curPulseGameObjects;
	private Vector3[] _curPulseObjsOriginScale;
	private GameRoundControl _gameRoundControl;
	private int _consecutiveFails;

	//-- Accessors
	public int CurrentTutorialStep { get { return _curTutorialStep; } set { _curTutorialStep = value; } }

	//-- Methods
	////////////////////////////////
	#region Init / Cleanup
	////////////////////////////////
	public void BtnAction_OnTutorialButtonPress( string pFunctionName )	{ AdvanceTutorialStep(); }

	/// <summary>
	/// Logs the start event and loads step 0 before GameRoundControl is looked up.
	/// </summary>
	public void Initialize(){
		_curTutorialStep = 0;
		_consecutiveFails = 0;
		DontDestroyOnLoad( gameObject );

		//Flurry Track Start Tutorial
		FlurryManager.Instance.LogEvent( FlurryManager.EVENT_START_ROUND_TUTORIAL, false );

		ActivateCurrentTutorialRoundStep();
		_gameRoundControl = GameObject.FindObjectOfType<GameRoundControl>();
	}

	public void CleanUp() {
		Destroy( _curTutorialPanel );
		Destroy( gameObject );
		Resources.UnloadUnusedAssets();
	}
	#endregion

	////////////////////////////////
	#region Load Panels
	////////////////////////////////
	public GameObject LoadTutorialPanel( string pPanelName ){
		// Asking for the panel already shown returns it unchanged; otherwise the old panel is
		// destroyed first, so only one tutorial panel exists at a time.
		if( _curTutorialPanel != null && _curTutorialPanel.name == pPanelName ) return _curTutorialPanel;

		if( _curTutorialPanel != null ){
			GameObject obj = _curTutorialPanel;
			Destroy( obj );
			Resources.UnloadUnusedAssets();
		}

		GameObject newPanel = Instantiate( Resources.Load( "TutorialObjects/" + pPanelName ) ) as GameObject;
		newPanel.name = pPanelName;
		newPanel.transform.parent = Singleton<MenuManager>.Instance.uiPanelSpawnRoot.transform;
		newPanel.transform.localPosition = Vector3.zero;
		newPanel.transform.localScale = Vector3.one;
		
		UIButtonMessageEx[] btnMsgs = newPanel.GetComponentsInChildren<UIButtonMessageEx>();
		for( int i = 0; i < btnMsgs.Length; ++i ){
			// Buttons without their own tutorialTarget are wired to this object so their presses
			// reach it.
			if( btnMsgs[i].tutorialTarget == null ) btnMsgs[i].tutorialTarget = gameObject;
		}
		QualitySettings.masterTextureLimit = Singleton<GameManager>.Instance.MasterTextureLimit;
		_curTutorialPanel = newPanel;
		return _curTutorialPanel;
	}

	public void LoadFinalStep(){
		// On the last step, the HUD's boost menu button is clicked on the player's behalf and then
		// pointed at this object.
		GameObject newPanel = LoadTutorialPanel( "Tutorial_Part2_Step" + _curTutorialStep.ToString() );
		Panel curPanel = Singleton<MenuManager>.Instance.curUIHUD;
		GameObject go = GameManager.FindRecursively( curPanel.gameObject, "Button_ToggleBoostMenu" );
		UIButtonMessageEx btnMsg = go.GetComponent<UIButtonMessageEx>();
		btnMsg.ForceClick();
		btnMsg.tutorialTarget = gameObject;
	}
	#endregion

	////////////////////////////////
	#region Step Logic
	////////////////////////////////
	public void ActivateCurrentTutorialRoundStep(){
		// With MAX_TUTORIAL_STEPS at 3, step 2 takes the LoadFinalStep path, while steps 0 and 1
		// load "Tutorial_Part2_Step0" and "Tutorial_Part2_Step1".
		if( _curTutorialStep == MAX_TUTORIAL_STEPS - 1 ) LoadFinalStep();
		else LoadTutorialPanel( "Tutorial_Part2_Step" + _curTutorialStep.ToString() );
	}

	public void AdvanceTutorialStep(){
		_curTutorialStep++;
		if( _curTutorialPanel != null ){
			GameObject obj = _curTutorialPanel;
			Destroy( obj );
			Resources.UnloadUnusedAssets();
		}

		// After step 2 the index becomes 3, which reaches the maximum and finishes the tutorial
		// instead of loading another panel.
		if( _curTutorialStep >= MAX_TUTORIAL_STEPS ) FinalizeTutorial();
		else ActivateCurrentTutorialRoundStep();
	}

	public void ReplayTutorialStep(){ StartCoroutine( __ReplayTutorialStep() ); }

	private IEnumerator __ReplayTutorialStep(){
		if( _curTutorialPanel != null ){
			GameObject oldPanel = _curTutorialPanel;
			Destroy( oldPanel );
			Resources.UnloadUnusedAssets();
		}
		// The step index is left unchanged, so the same step reloads after the pause.
		LoadTutorialPanel( "Tutorial_FailPose" );
		yield return new WaitForSeconds( 3.0f );
		ActivateCurrentTutorialRoundStep();
	}
	#endregion

	////////////////////////////////
	#region Tutorial Finalization
	////////////////////////////////
	public void FinalizeTutorial(){
		FlurryManager.Instance.LogEvent( FlurryManager.EVENT_FINISH_ROUND_TUTORIAL, false );

		GameRoundControl roundControl = GameObject.FindObjectOfType<GameRoundControl>();
		// Starts the real round, passing true, and then removes this controller.
		roundControl.StartGameRound( true );
		Destroy( gameObject );
		Resources.UnloadUnusedAssets();
	}
	#endregion
}
