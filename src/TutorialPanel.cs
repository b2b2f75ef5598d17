/*
 * Base class for one tutorial step panel. TutorialManager instantiates a subclass and calls
 * Initialize, then StartStep. StartStep asks the subclass through CanStartStep and, if allowed,
 * locks the menu's controls before StepStarting runs. The subclass calls EndStep when its step is
 * done; EndStep restores the controls and reports to TutorialManager.StepComplete, which moves on
 * to the next step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Utilities;

public abstract class TutorialPanel : Panel
{
    [Header("Tutorial Step")]
    public TutorialType tutorialType;
    public string stepName = string.Empty;
    public string linkedPanel = string.Empty;
    /// <summary>
    /// With this default, the step is shown only if the next top screen change lands on
    /// linkedPanel; otherwise the tutorial ends.
    /// </summary>
    public TutorialTransitionType tutorialTransitionType = TutorialTransitionType.WaitForOneTransition;

    protected bool isActive = false;

    /// <summary>
    /// Parallel arrays: the selectables touched by DeactivateAllSelectables and their enabled state
    /// beforehand, used to restore them.
    /// </summary>
    private Selectable[] deactivatedSelectables;
    private bool[] deactivatedSelectablesPrevEnabled;
    /// <summary>
    /// Subclasses clear this to leave the menu's controls usable during the step.
    /// </summary>
    protected bool doDisableAllSelectables = true;

    protected abstract void StepStarting();
    protected abstract void StepEnding();
    protected abstract bool CanStartStep();

    public override void Initialize()
    {
        base.Initialize();
        // The panel's canvas renders through the tutorial camera.
        canvasComponent.worldCamera = CameraManager.Instance.tutorialCamera;
    }

    public override IEnumerator ScreenWillAppear()
    {
        yield return StartCoroutine(base.ScreenWillAppear());
    }

    public override IEnumerator ScreenDidAppear()
    {
        yield return StartCoroutine(base.ScreenDidAppear());
    }

    public override IEnumerator ScreenWillDisappear()
    {
        yield return StartCoroutine(base.ScreenWillDisappear());
    }

    public override IEnumerator ScreenDidDisappear()
    {
        yield return StartCoroutine(base.ScreenDidDisappear());
    }


    public bool StartStep()
    {
        if (!CanStartStep())
        {
            Debug.LogError("Could not start Tutorial Panel: " + gameObject.name);
            // Returning false makes TutorialManager destroy this panel and end the tutorial.
            return false;
        }
        if (doDisableAllSelectables)
        {
            DeactivateAllSelectables();
        }
        StepStarting();
        this.isActive = true;
        return true;
    }

    public void EndStep()
    {
        // The subclass's StepEnding runs before the controls are restored and before the manager
        // activates the next step.
        StepEnding();
        this.isActive = false;
        ActivateAllSelectables();
        Singleton<TutorialManager>.Instance.StepComplete(this);
    }

    private void DeactivateAllSelectables()
    {
        bool isMap2D = FindObjectOfType<MetaMap2dInterface>() != null;

        // A second lock first restores the previous one, so the saved enabled states are not
        // overwritten with already-disabled values.
        if (deactivatedSelectables != null)
        {
            ActivateAllSelectables();
        }

        // Collected from the whole MenuManager hierarchy, including inactive objects.
        deactivatedSelectables = Singleton<MenuManager>.Instance.GetComponentsInChildren<Selectable>(true);
        deactivatedSelectablesPrevEnabled = new bool[deactivatedSelectables.Length];
        for (int i = 0; i < deactivatedSelectables.Length; i++)
        {
            // special case when the selectable deals with toggle behavior
            if (deactivatedSelectables[i] is Toggle)
            {
                // don't make toggles uninteractable if they currently aren't on
                // otherwise, we lock the user out from other toggle behavior in the same group (explore view vs gallery view)
                if (!((Toggle)deactivatedSelectables[i]).isOn)
                {
                    deactivatedSelectables[i].interactable = false;
                }
            }
            else if (isMap2D)
            {
                // On the 2D meta map, only controls that are currently interactable get disabled;
                // the rest keep their enabled state.
                deactivatedSelectablesPrevEnabled[i] = deactivatedSelectables[i].enabled;
                if (deactivatedSelectables[i].interactable)
                {
                    deactivatedSelectables[i].enabled = false;
                }
            }
            else
            {
                deactivatedSelectablesPrevEnabled[i] = deactivatedSelectables[i].enabled;
                deactivatedSelectables[i].enabled = false;
            }
        }
    }

    private void ActivateAllSelectables()
    {
        if (deactivatedSelectables == null)
        {
            return;
        }
        for (int i = 0; i < deactivatedSelectables.Length; i++)
        {
            if (deactivatedSelectables[i] != null)
            {
                if (deactivatedSelectables[i] is Toggle)
                {
                    // On restore every toggle is made interactable, including ones that were left
                    // alone because they were on.
                    deactivatedSelectables[i].interactable = true;
                }
                else
                {
                    deactivatedSelectables[i].enabled = deactivatedSelectablesPrevEnabled[i];
                }
            }
        }
        deactivatedSelectables = null;
    }

}
