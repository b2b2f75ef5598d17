/*
 * Runs one spin machine that belongs to a bonus spin interface. A spin charges the bet in soft or
 * hard cash, or nothing during free play. It then locks every sibling machine's button, plays the
 * spin animation and rolls the reward list. A win shows floating labels and, after a delay, has
 * the parent reset all machines. A zero-amount reward resets only this machine.
 * UpdateWithSlotMachineData fills in the prize and cost labels from the slot data.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SpinMachine : MonoBehaviour
{
    #region Animations
    /// <summary>
    /// Before playing, this state name is checked with HasState. If the animator lacks the state,
    /// the wait and the blank sprite are skipped.
    /// </summary>
    const string SPIN_ANIMATION_NAME = "Spin";
    #endregion

    #region Public variables 
    public TextMeshProUGUI prizeAmountText;
    public Image prizeCurrency;
    public Image spinner;
    public Animator spinnerAnimator;
    public Button spinButton;
    public TextMeshProUGUI spinButtonCostText;
    public GameObject rewardGameObject;
    public GameObject costSpinGameObject;
    public GameObject freeSpinGameObject;
    public TextMeshProUGUI rewardAmountLabel;
    public Image rewardIcon;
    #endregion

    #region Machine data
    public SlotData data;
    public CashType betCurrencyType;
    public BonusSpinIslandInterface parentInterface;
    #endregion

    #region Monobehaviour
    void Awake()
    {
        // The reward panel stays hidden until a roll picks a reward.
        rewardGameObject.SetActive(false);
    }
    #endregion

    #region Public methods
    public void BtnAction_Spin()
    {
        // Disabled to block repeat presses during the spin. PlaySpinAnimation turns it back on.
        spinButton.enabled = false;
        // Only the currency named by betCurrencyType is charged. For example, betAmount 50 with
        // HardCash gives spinCost 0 and gemCost 50.
        int spinCost = betCurrencyType == CashType.SoftCash ? data.betAmount : 0;
        int gemCost = betCurrencyType == CashType.HardCash ? data.betAmount : 0;
        if (parentInterface.isFreePlay)
        {
            spinCost = 0;
            gemCost = 0;
        }
        if (GameManager.Instance.CheckIfEnoughResources(spinCost, gemCost, 0, 0, 0, true))
        {
            // The parent is told about the spin only when the resource check passes.
            parentInterface.OnSpin();
        }
        else
        {
            spinButton.enabled = true;
        }

        if (GameManager.Instance.SpendResources(spinCost, gemCost, 0, 0, 0, string.Empty))
        {
            // Locks the buttons of all machines on this interface, including this one, until the
            // outcome is handled.
            for (int x = 0; x < parentInterface.spinMachines.Count; x++)
            {
                parentInterface.spinMachines[x].spinButton.interactable = false;
            }
            StartCoroutine(PlaySpinAnimation(() =>
            {
                // Rewards are tested in list order, each with a fresh roll, and the first one that
                // passes wins. With probabilities 0.1 then 0.5, the second entry's real chance is
                // 0.9 × 0.5 = 0.45.
                for (int x = 0; x < data.rewards.Count; x++)
                {
                    SlotReward slotReward = data.rewards[x];
                    float value = Random.value;
                    if (value <= slotReward.probability)
                    {
                        // Unity's integer Random.Range excludes its upper bound, so the +1 makes
                        // maxWinAmount reachable. A range of 5..10 yields 5 through 10.
                        int rewardAmount = Random.Range(slotReward.minWinAmount, slotReward.maxWinAmount + 1);
                        // Only one of these two values is non-zero. Both award calls run, and one
                        // of them awards 0.
                        int goldReward = slotReward.rewardType == CashType.SoftCash ? rewardAmount : 0;
                        int gemReward = slotReward.rewardType == CashType.HardCash ? rewardAmount : 0;
                        rewardAmountLabel.text = string.Format("x {0}", rewardAmount);
                        if (slotReward.rewardType == CashType.SoftCash)
                        {
                            rewardIcon.sprite = SpriteUtils.Instance.GetSpriteForName("Icon_SoftCash");
                        }
                        else
                        {
                            rewardIcon.sprite = SpriteUtils.Instance.GetSpriteForName("Icon_HardCash");
                        }
                        rewardGameObject.SetActive(true);
                        GameManager.Instance.AwardSoftCash(goldReward, claimable: true);
                        GameManager.Instance.AwardHardCash(gemReward, claimable: true);
                        if (rewardAmount > 0)
                        {
                            parentInterface.WinNarrator();
                            ShowClaimPrizeInterface(rewardAmount, slotReward.rewardType);
                        }
                        else
                        {
                            // For a zero amount, the narrator resumes, this machine resets and
                            // every button is unlocked at once, with no claim labels shown.
                            parentInterface.ResumeNarrator();
                            ResetMachine();
                            parentInterface.spinMachines.ForEach(m => m.spinButton.interactable = true);
                        }
                        break;
                    }
                }
            }));
        }
        else
        {
            for (int x = 0; x < parentInterface.spinMachines.Count; x++)
            {
                parentInterface.spinMachines[x].spinButton.interactable = true;
            }
        }
    }

    /// <summary>
    /// Spawns the "winner" label at the parent's spawn point and the amount label at the reward
    /// panel. After the delay of 1 given to CoroutineEx, it unlocks every machine's button and asks
    /// the parent to reset them all.
    /// </summary>
    public void ShowClaimPrizeInterface(int reward, CashType type)
    {
        string rewardedCurrencyTypeText;
        if (type == CashType.SoftCash)
        {
            rewardedCurrencyTypeText = "SlotsWinGoldFloatingTextLabel";
        }
        else
        {
            rewardedCurrencyTypeText = "SlotsWinGemsFloatingTextLabel";
        }
        MenuManager.Instance.DisplayFloatingLabel("SlotsWinnerFloatingTextLabel", parentInterface.winnerTextSpawnPoint.transform.position, parentInterface.winnerTextSpawnPoint.layer, duration: 1);
        MenuManager.Instance.DisplayFloatingLabel(rewardedCurrencyTypeText, rewardGameObject.transform.position, rewardGameObject.layer, duration: 1, overrideLabel: "+" + reward);
        CoroutineEx.StartCoroutine(this, () =>
        {
            for (int x = 0; x < parentInterface.spinMachines.Count; x++)
            {
                parentInterface.spinMachines[x].spinButton.interactable = true;
            }
            parentInterface.ResetAllMachines();
        }, 1);
    }

    /// <summary>
    /// Returns the spinner to Idle, hides the reward, and shows either the free or the cost badge,
    /// following the parent's isFreePlay.
    /// </summary>
    public void ResetMachine()
    {
        rewardGameObject.SetActive(false);
        spinnerAnimator.Play("Idle");
        if (parentInterface.isFreePlay)
        {
            freeSpinGameObject.SetActive(true);
            costSpinGameObject.SetActive(false);
        }
        else
        {
            freeSpinGameObject.SetActive(false);
            costSpinGameObject.SetActive(true);
        }
    }

    public void UpdateWithSlotMachineData(SlotData data)
    {
        this.data = data;
        var maxHardCashReward = 0;
        var maxSoftCashReward = 0;
        for (int x = 0; x < this.data.rewards.Count; x++)
        {
            var reward = this.data.rewards[x];
            if (reward.rewardType == CashType.HardCash)
            {
                maxHardCashReward = Mathf.Max(maxHardCashReward, reward.maxWinAmount);
            }
            else if (reward.rewardType == CashType.SoftCash)
            {
                maxSoftCashReward = Mathf.Max(maxSoftCashReward, reward.maxWinAmount);
            }
        }
        // Shows the soft-cash maximum unless some hard-cash reward can exceed 1 or no soft-cash
        // reward exists. For example, a hard max of 1 with a soft max of 500 shows "500", while a
        // hard max of 20 shows "20".
        if (maxHardCashReward <= 1 && maxSoftCashReward > 0)
        {
            prizeAmountText.text = maxSoftCashReward.ToString();
        }
        else
        {
            prizeAmountText.text = maxHardCashReward.ToString();
        }
        spinButtonCostText.text = this.data.betAmount.ToString();
    }

    private IEnumerator PlaySpinAnimation(System.Action onDone)
    {
        if (spinnerAnimator.HasState(0, UnityEngine.Animator.StringToHash(SPIN_ANIMATION_NAME)))
        {
            spinnerAnimator.Play(SPIN_ANIMATION_NAME);
            // Waits one frame so the animator has entered Spin before its clip info is read. The
            // wait then lasts as long as the longest current clip.
            yield return new WaitForEndOfFrame();
            float animationDuration = 0;
            AnimatorClipInfo[] clips = spinnerAnimator.GetCurrentAnimatorClipInfo(0);
            for (int x = 0; x < clips.Length; x++)
            {
                animationDuration = Mathf.Max(animationDuration, clips[x].clip.length);
            }
            yield return new WaitForSeconds(animationDuration);
            spinner.sprite = SpriteUtils.Instance.GetSpriteForName("Spinner_Blank");
        }
        // Runs whether or not the Spin state exists, so the button is unlocked and the callback
        // always fires.
        spinButton.enabled = true;
        onDone();
    }
    #endregion
}
