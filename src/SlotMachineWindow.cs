/*
 * Runs a slot-machine panel with three cave buttons. Each spin draws a random prize from
 * availablePrizes, charges the price for that cave, plays a particle burst and advances a row of
 * SlotSpinControl counters built from the children of spinCounters. SlotSpinControl wraps one
 * counter object, finds its SpinContainer and SpinToken images, and treats a counter that has a
 * Text label as a free spin. After each paid spin the current counter's token is shown; after the
 * last counter, all tokens are hidden and the cycle starts again from the first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Utilities;

public class SlotSpinControl
{
	public GameObject owner;
	public Image spinContainer;
	public Image spinToken;
	public Text label;

	/// <summary>
	/// Scans the direct children by name for the two images. If several children carry a Text, the
	/// last one becomes the label. The token starts hidden.
	/// </summary>
	public SlotSpinControl(GameObject go)
	{
		owner = go;
		for (int i = 0; i < owner.transform.childCount; i++)
		{
			var child = owner.transform.GetChild(i).gameObject;
			var image = child.GetComponent<Image>();
			var text = child.GetComponent<Text>();
			if (image && child.name == "SpinContainer") {
				spinContainer = image;
			}
			else if (image && child.name == "SpinToken") {
				spinToken = image;
			}
			if (text) {
				label = text;
			}
			Deactivate();
		}
	}

	/// <summary>
	/// A counter with a label spins free: _MakeASpin sets both prices to 0.
	/// </summary>
	public bool isFreeSpin
	{
		get {
			return label != null;
		}
	}

	public void Activate()
	{
		if (spinToken) {
			spinToken.gameObject.SetActive(true);
		}
	}

	public void Deactivate()
	{
		if (spinToken) {
			spinToken.gameObject.SetActive(false);
		}
	}
}

public class SlotMachineWindow : Panel
{
    public Button buttonCave1;
    public Button buttonCave2;
    public Button buttonCave3;

    public Transform particleSpawnPoint1;
    public Transform particleSpawnPoint2;
    public Transform particleSpawnPoint3;

	public Image tutorialBubble;
	public GameObject spinCounters;
    public NarrativeModelControl narrativeControl;

    public GameObject infoPanel;

    private SlotSpinControl _currentSpinControl;
    private List<SlotSpinControl> _spinControls = new List<SlotSpinControl>();
    /// <summary>
    /// Each entry has the same chance, so a prize of 1 comes up 4 times in 9 and 256 once in 9.
    /// </summary>
    private List<int> availablePrizes = new List<int>() { 1, 1, 4, 1, 16, 32, 1, 128, 256 };

    public override void Initialize()
    {
        base.Initialize();

		// spinCounters needs at least one child, because the first control becomes the current
		// counter.
		_spinControls.Clear();
		for (int i = 0; i < spinCounters.transform.childCount; i++) {
			var child = spinCounters.transform.GetChild(i).gameObject;
			_spinControls.Add(new SlotSpinControl(child));
		}
		_currentSpinControl = _spinControls [0];
    }

	void Update ()
	{
	}

	public override void Show(bool pImmediate, int pLayer)
    {
        base.Show(pImmediate, pLayer);
        StartCoroutine(__Animate());
    }

    #region BUTTON-EVENT METHODS
    public void MakeASpin(Button button)
    {
        StartCoroutine(_MakeASpin(button));
    }

    public IEnumerator _MakeASpin(Button button)
    {
        int softCashPrice = 0;
        int hardCashPrice = 0;

        int softCashAward = 0;
        int hardCashAward = 0;

        // Random.Range with int arguments excludes the upper bound, so the index covers the list
        // exactly.
        int randomIndex = Random.Range(0, availablePrizes.Count);
        int prize = availablePrizes[randomIndex];

        CashType cashType = CashType.SoftCash;

        Transform spawnPoint = particleSpawnPoint1;

        infoPanel.gameObject.SetActive(false);

        tutorialBubble.gameObject.SetActive(false);

        // Cave 1 costs 100 soft cash and pays the prize in soft cash; caves 2 and 3 cost 1 and 3
        // hard cash and pay the prize in hard cash.
        if (button == buttonCave1)
        {
            softCashPrice = 100;
            hardCashPrice = 0;

            softCashAward = prize;
            hardCashAward = 0;

            cashType = CashType.SoftCash;

            spawnPoint = particleSpawnPoint1;
        }
        else if (button == buttonCave2)
        {
            softCashPrice = 0;
            hardCashPrice = 1;

            softCashAward = 0;
            hardCashAward = prize;

            cashType =CashType.HardCash;

            spawnPoint = particleSpawnPoint2;
        }
        else if (button == buttonCave3)
        {
            softCashPrice = 0;
            hardCashPrice = 3;

            softCashAward = 0;
            hardCashAward = prize;

            cashType = CashType.HardCash;

            spawnPoint = particleSpawnPoint3;
        }
        else
        {
            Debug.LogError("Only buttons can use this method");
            yield return 0;
        }

		if (_currentSpinControl.isFreeSpin) {
			softCashPrice = 0;
			hardCashPrice = 0;
		}

        // Converts the spawn point from UI camera space to screen space and then into the
        // image-effect camera's world space, so the particle appears over the button.
        Vector3 worldPos = CameraManager.Instance.uiCamera.WorldToScreenPoint(spawnPoint.position);
        Vector3 screenPos = Singleton<ImageEffectManager>.Instance.imageEffectCam.ScreenToWorldPoint(worldPos);

        Singleton<ParticleManager>.Instance.StartParticleEffect(ParticleEffectType.StarMastery, screenPos,  LayerMask.NameToLayer(GlobalGUIValues.LAYER_IMAGE_EFFECT), 0.0f);


        // CURRENCY CHARGES - check if we're allowed to do
        bool isEnough = Singleton<GameManager>.Instance.CheckIfEnoughResources(
												softCashPrice,
												hardCashPrice,
												0,
												0,
												0,
												true);

        if (isEnough)
        {
            buttonCave1.interactable = false;
            buttonCave2.interactable = false;
            buttonCave3.interactable = false;

            // The buttons stay locked during this half-second pause, which blocks a second spin
            // before the charge is made.
            yield return new WaitForSeconds(0.5f);

            Singleton<GameManager>.Instance.SpendSoftCash(softCashPrice, false);
            Singleton<GameManager>.Instance.SpendHardCash(hardCashPrice, false, string.Empty, true);
			_currentSpinControl.Activate();
			int idx = _spinControls.IndexOf (_currentSpinControl);
			// Wraps around after the last counter: every token is hidden and counting restarts at
			// the first control.
			if (idx == _spinControls.Count - 1) {
				foreach (var control in _spinControls) {
					control.Deactivate ();
				}
				_currentSpinControl = _spinControls [0];
			} else {
				_currentSpinControl = _spinControls [++idx];
			}

            if (prize > 0)
            {
                Singleton<MenuManager>.Instance.DisplayClaimPrizeWindow(cashType, prize);
            }
        }

        // Runs whether or not the player could pay, so the buttons and the info panel always come
        // back.
        buttonCave1.interactable = true;
        buttonCave2.interactable = true;
        buttonCave3.interactable = true;

        infoPanel.gameObject.SetActive(true);
    }

    public void CloseWindow()
    {
        PopScreen();
    }
    #endregion

    #region OTHER METHODS
    /// <summary>
    /// Only waits until the narrative model's animator is assigned; it returns nothing.
    /// </summary>
    private IEnumerator __Animate()
    {
        while (narrativeControl.narAnimator == null)
        {
            yield return new WaitForEndOfFrame();
        }
    }
    #endregion
}
