/*
 * Runs a tutorial as an ordered list of steps described by TutorialStepData. Initialize resets to
 * step 0 and keeps the object across scene loads. For each step, a coroutine waits until the named
 * panel and focal button exist, disables all selectables, loads a numbered tutorial panel, waits
 * initDelay, and then hooks the step's button so that a click advances. Advancing past the last
 * entry finalizes: selectables are re-enabled, the attached Menu is hidden and this object is
 * destroyed.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class TutorialStepData
{
	public string stepName;
	public string panelName;
	public float initDelay;
	public string activeBtnName;
	public string[] pulseObjNames;

	public TutorialStepData()
	{
		this.stepName		= string.Empty;
		this.panelName		= string.Empty;
		this.initDelay		= 0;
		this.activeBtnName = string.Empty;
		this.pulseObjNames	= new string[0];
	}
};

public class TutorialControl : MonoBehaviour
{
	public bool		isActive;
	public int		tutorialSectionID;

	public TutorialStepData[]	stepData;

	private Menu					curUIMenu;
	private Panel					curTutorialPanel;

	private UnityEngine.UI.Button	curActiveBtn;
	private int						_curTutorialStep;

	private GameObject[]			_curPulseGameObjects;
	private Vector3[]				_curPulseObjsOriginScale;

	public int CurrentTutorialStep
	{
		get { return this._curTutorialStep; }
		set { this._curTutorialStep = value; }
	}

	public void BtnAction_OnTutorialButtonPress()
	{
		Debug.Log("ON TUT BUTTON PRESS");
		// Removed before advancing, because the next step adds the listener again and a reused
		// button would otherwise advance once per listener.
		curActiveBtn.onClick.RemoveListener(BtnAction_OnTutorialButtonPress);
		this.AdvanceTutorialStep();
	}

	public void Initialize(Menu pCurrentMenu)
	{
		if (MeetsRequirementsToRun() == false)
		{
			this.FinalizeTutorial();
			return;
		}

		isActive = true;
		_curTutorialStep	= 0;
		curUIMenu			= pCurrentMenu;

		DontDestroyOnLoad(this.gameObject);
		ActivateCurrentTutorialStep();
	}

	public void ActivateCurrentTutorialStep()
	{
		StartCoroutine("__ActivateCurrentTutorialStep");
	}

	public IEnumerator __ActivateCurrentTutorialStep()
	{
		// On the HUD panel, waits each frame until a GameRoundControl exists and pauses the round
		// before the step is shown.
		if (stepData[_curTutorialStep].panelName == "Panel_GameRoundHUD")
		{
			GameRoundControl gameRoundControl = null;
			do
			{
				gameRoundControl = GameObject.FindObjectOfType<GameRoundControl>();

				yield return new WaitForEndOfFrame();
			} while (gameRoundControl == null);
			gameRoundControl.PauseGameRound();
		}

		GameObject currentPanelObj = null;
		GameObject focalObject = null;
		bool doContinue = true;

		do
		{
			currentPanelObj = GameObject.Find(stepData[_curTutorialStep].panelName);
			focalObject = GameObject.Find(stepData[_curTutorialStep].activeBtnName);

			if (currentPanelObj != null)
			{
				// An empty activeBtnName means no focal object is required, so the panel alone
				// ends the wait.
				if (focalObject != null || stepData[_curTutorialStep].activeBtnName == string.Empty)
				{
					doContinue = false;
				}
			}

			Debug.Log("WAITING FOR FOCAL OBJECT AND PANEL");

			yield return new WaitForEndOfFrame();
		} while (doContinue);

		SetAllSelectablesActive(false);
		Panel newTutPanel = LoadCurrentTutorialStep();

		yield return new WaitForSeconds(stepData[_curTutorialStep].initDelay);

		// Without a named button, the step is advanced by a Button_Continue inside the loaded
		// tutorial panel instead of one on the game panel.
		string buttonName = stepData[_curTutorialStep].activeBtnName != string.Empty
									? stepData[_curTutorialStep].activeBtnName
									: "Button_Continue";

		GameObject parentObj = stepData[_curTutorialStep].activeBtnName != string.Empty
										? currentPanelObj
										: newTutPanel.gameObject;

		GameObject btnObject = GameManager.FindRecursively(parentObj, buttonName);

		Debug.Log("SEARCHING " + parentObj.name + " for " + buttonName);

		// If no Button is found, no listener is attached and the step stays on screen.
		if (btnObject != null)
		{
			UnityEngine.UI.Button btnScript = btnObject.GetComponent<UnityEngine.UI.Button>();
			if (btnScript)
			{
				curActiveBtn	= btnScript;
				btnScript.enabled	= true;
				btnScript.gameObject.SetActive(true);

				btnScript.onClick.AddListener(BtnAction_OnTutorialButtonPress);

				Debug.Log("ACTIVE BUTTON FOUND");
			}
		}
	}

	public Panel LoadCurrentTutorialStep()
	{
		Debug.Log("LOADING TUTORIAL STEP");

		// Panel names are 1-based: section 2 at step index 0 loads TutorialPanel_Part2Step1.
		string panelName = "TutorialPanel_Part" + tutorialSectionID + "Step" + (_curTutorialStep + 1);
		return Singleton<MenuManager>.Instance.LoadUITutorialStep(panelName);
	}

	public void SetAllButtonsActive(bool pActivate)
	{
		UnityEngine.UI.Button[] buttonsStuffInTown = GameObject.FindObjectsOfType<UnityEngine.UI.Button>();
		for (int i = 0; i < buttonsStuffInTown.Length; ++i)
		{
			buttonsStuffInTown[i].enabled = pActivate;
		}
	}

	public void SetAllSelectablesActive(bool pActivate)
	{
		UnityEngine.UI.Selectable[] selectables = GameObject.FindObjectsOfType<UnityEngine.UI.Selectable>();
		for (int i = 0; i < selectables.Length; ++i)
		{
			selectables[i].enabled = pActivate;
		}
	}

	public void AdvanceTutorialStep()
	{
		++_curTutorialStep;

		// With three steps, a press on index 2 moves to 3, which equals stepData.Length and
		// finalizes.
		if (_curTutorialStep >= this.stepData.Length)
		{
			FinalizeTutorial();
		}
		else
		{
			ActivateCurrentTutorialStep();
		}
	}

	public void FinalizeTutorial()
	{
		Debug.Log("TUTORIAL FINALIZED");

		isActive = false;
		SetAllSelectablesActive(true);

		Menu thisMenu = gameObject.GetComponent<Menu>();
		// GetComponent must find a Menu on this object; HideAll runs before Destroy, which takes
		// effect at the end of the frame.
		thisMenu.HideAll(true);

		Destroy(gameObject);

		Resources.UnloadUnusedAssets();
	}

	protected bool MeetsRequirementsToRun()
	{
		return true;
	}
};
