/*
 * Drives a short tutorial of prefab panels loaded from Resources as
 * TutorialObjects/Tutorial_Part3_Step followed by the step index. Initialize starts at step 0 and
 * keeps the object across scene loads. Each step loads its panel, routes panel buttons without a
 * tutorialTarget to this object and disables every UIButtonEx. AdvanceTutorialStep destroys the
 * current panel and either loads the next one or, at MAX_TUTORIAL_STEPS, clears the game manager's
 * final tutorial flag, re-enables the buttons and destroys itself.
 */
using UnityEngine;

public class TutorialFinalInfoControl : MonoBehaviour
{
	public delegate bool ButtonCallback();

	/// <summary>
	/// Step indices run from 0 to MAX_TUTORIAL_STEPS - 1; with 2, the panels Tutorial_Part3_Step0
	/// and Tutorial_Part3_Step1 are shown.
	/// </summary>
	public static int MAX_TUTORIAL_STEPS = 2;
	private GameObject _curTutorialPanel;
	private int _curTutorialStep;
	private GameObject[] _curPulseGameObjects;
	private Vector3[] _curPulseObjsOriginScale;

	public int CurrentTutorialStep
	{
		get { return this._curTutorialStep; }
		set { this._curTutorialStep = value; }
	}

	public void BtnAction_OnTutorialButtonPress(string pFunctionName)
	{
		this.AdvanceTutorialStep();
	}

	public void Initialize()
	{
		this._curTutorialStep = 0;
		DontDestroyOnLoad(this.gameObject);
		this.ActivateCurrentTutorialRoundStep();
	}

	public void CleanUp()
	{
		Destroy(this._curTutorialPanel);
		Destroy(this.gameObject);

		Resources.UnloadUnusedAssets();
	}

	public void SetButtonsAsActive(bool pIsActive)
	{
		UIButtonEx[] battleSummaryButtons = GameObject.FindObjectsOfType<UIButtonEx>();
		for (int i = 0; i < battleSummaryButtons.Length; ++i)
		{
			battleSummaryButtons[i].isEnabled = pIsActive;
			battleSummaryButtons[i].UpdateColor(pIsActive, false);
		}
	}

	public GameObject LoadTutorialPanel(string pPanelName)
	{
		// Asking again for the panel already shown returns it unchanged instead of instantiating a
		// copy.
		if (_curTutorialPanel != null && _curTutorialPanel.name == pPanelName)
		{
			return _curTutorialPanel;
		}

		if (_curTutorialPanel != null)
		{
			GameObject lastTutorialPanel = _curTutorialPanel;
			Destroy(lastTutorialPanel);

			Resources.UnloadUnusedAssets();
		}

		GameObject newTutorialPanel = GameObject.Instantiate(Resources.Load("TutorialObjects/" + pPanelName)) as GameObject;
		newTutorialPanel.name = pPanelName;
		// The new panel is parented under the menu manager's spawn root and reset to zero position
		// and unit scale.
		newTutorialPanel.transform.parent = Singleton<MenuManager>.Instance.uiPanelSpawnRoot.transform;
		newTutorialPanel.transform.localPosition = Vector3.zero;
		newTutorialPanel.transform.localScale = Vector3.one;

		UIButtonMessageEx[] buttonMessages = newTutorialPanel.GetComponentsInChildren<UIButtonMessageEx>();
		for (int i = 0; i < buttonMessages.Length; ++i)
		{
			// Buttons that already name a tutorialTarget keep it; the rest send their messages to
			// this object.
			if (buttonMessages[i].tutorialTarget == null)
			{
				buttonMessages[i].tutorialTarget = this.gameObject;
			}
		}

		QualitySettings.masterTextureLimit = Singleton<GameManager>.Instance.MasterTextureLimit;

		_curTutorialPanel = newTutorialPanel;

		return _curTutorialPanel;
	}

	public void LoadFinalStep()
	{
		GameObject newTutorialPanel = this.LoadTutorialPanel("Tutorial_Part3_Step" + this._curTutorialStep);
		Panel thisMenu = Singleton<MenuManager>.Instance.curUIHUD;
		GameObject buttonGO = GameManager.FindRecursively(thisMenu.gameObject, "Button_ToggleBoostMenu");
		UIButtonMessageEx buttonMessage = buttonGO.GetComponent<UIButtonMessageEx>();
		// Clicks the HUD's boost menu button from code before redirecting its messages to this
		// object.
		buttonMessage.ForceClick();
		buttonMessage.tutorialTarget = this.gameObject;
	}

	public void ActivateCurrentTutorialRoundStep()
	{
		this.LoadTutorialPanel("Tutorial_Part3_Step" + this._curTutorialStep);
		this.SetButtonsAsActive(false);
	}

	public void AdvanceTutorialStep()
	{
		UIButtonEx[] buttonsStuffInTown = GameObject.FindObjectsOfType<UIButtonEx>();

		++this._curTutorialStep;

		if (this._curTutorialPanel != null)
		{
			GameObject lastTutorialPanel = this._curTutorialPanel;
			Destroy(lastTutorialPanel);
			Resources.UnloadUnusedAssets();
		}

		if (this._curTutorialStep >= MAX_TUTORIAL_STEPS)
		{
			this.FinalizeTutorial();
		}
		else
		{
			this.ActivateCurrentTutorialRoundStep();
		}
	}

	public void FinalizeTutorial()
	{
		Singleton<GameManager>.Instance.isFinalTutorialActive = false;
		SetButtonsAsActive(true);

		Destroy(this.gameObject);
		Resources.UnloadUnusedAssets();
	}
};
