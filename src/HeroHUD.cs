/*
 * Runs a hero heads-up display with three mugshot slots for the party, plus three skill buttons
 * and a mana bar for the active character. Initialize fills the slots and picks sprites and
 * animations by each character's life state. It then starts a coroutine that finds the active hero
 * and locks the other living heroes behind a swap countdown. UpdateBars refreshes health for every
 * slot, and mana and skill pulses for the active hero. Button callbacks forward presses to the
 * GameRoundHUD passed to Initialize, so Initialize must run before any button is pressed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class HeroHUD : MonoBehaviour
{
  /// <summary>
  /// Pairs a character with the internal name read at construction. Equality compares only those
  /// names, so two values holding different character objects with the same name count as equal. A
  /// default struct has a null name and reads as IsNull.
  /// </summary>
  public struct HUDCharacter
  {
    public PlayerCharacter character;
    public string internalName;

    public HUDCharacter(PlayerCharacter pCharacter)
    {
      character = pCharacter;
      internalName = pCharacter.myActorData.internalName;
    }

    public bool IsDead
    {
      // A missing character counts as dead, so empty and default slots also report IsDead.
      get { return character == null || character.IsDead; }
    }

    public bool IsNull
    {
      // Marks an unused slot, which Initialize hides instead of showing.
      get { return internalName == null || internalName == string.Empty; }
    }

    public static bool operator ==(HUDCharacter character1, HUDCharacter character2)
    {
      return character1.internalName == character2.internalName;
    }

    public static bool operator !=(HUDCharacter character1, HUDCharacter character2)
    {
      return character1.internalName != character2.internalName;
    }
  }

  /// <summary>
  /// Serializable so each slot's widgets can be assigned in the Inspector; interactable reads false
  /// when no button is set.
  /// </summary>
  [Serializable]
  public class HeroMugshot
  {
    public HUDCharacter hudCharacter;
    public Button button;
    public Image mugshotImage;
    public Animator animator;
    public TextMeshProUGUI countdownText;
    public Image countdownImage;
    public Slider healthSlider;
    public CanvasGroup canvasGroup;

    public bool interactable
    {
      get { return button != null ? button.interactable : false; }
      set { if(button != null) button.interactable = value; }
    }

    public GameObject gameObject
    {
      // The slot's GameObject is the button's, so activating or deactivating it shows or hides the
      // whole mugshot.
      get { return button.gameObject; }
    }

    public float alpha
    {
      get { return canvasGroup.alpha; }
      set { canvasGroup.alpha = value; }
    }
  }

  public CanvasGroup skillsGroup;

  public Button heroSkill1;
  public Button heroSkill2;
  public Button heroSkill3;

  public Image heroSkill1Image;
  public Image heroSkill2Image;
  public Image heroSkill3Image;

  public CanvasGroupFader[] manaGlows;

  [Space(10.0f)]
  public TextMeshProUGUI textMana;
  public Slider manaSlider;

  [Space(10.0f)]
  public HeroMugshot[] heroMugshots;

  /// <summary>
  /// Both are rebuilt by UpdateActiveHero from heroMugshots; activeHeroMugshot stays null if no
  /// slot holds the first active player.
  /// </summary>
  public HeroMugshot activeHeroMugshot;
  public List<HeroMugshot> inactiveHeroMugshots;

  public Transform manaBarParent;
  /// <summary>
  /// Entry 0 is the template that InstantiateManaBar clones.
  /// </summary>
  public List<GameObject> manaBarGameObjects;

  private Animator myAnimator;
  private GameRoundHUD gameRoundHUD;

  /// <summary>
  /// Kept so a looping pulse is started only when none is already active for that button.
  /// </summary>
  private Tweener skill1Tweener;
  private Tweener skill2Tweener;
  private Tweener skill3Tweener;

  public void BtnAction_Skill(int pSkillNumber)
  {
    gameRoundHUD.SkillButtonPress(activeHeroMugshot.hudCharacter.character, pSkillNumber);
  }

  public void BtnAction_SelectHero(int heroNum)
  {
    // heroNum is 1-based, so the first hero button passes 1 and reads slot 0.
    gameRoundHUD.HeroButtonPress(heroMugshots[heroNum - 1].hudCharacter.character);
  }

  void Start()
  {
    for (int i = 0; i < manaGlows.Length; i++)
    {
      manaGlows[i].SetAlpha(0.0f);
    }
  }

  /// <summary>
  /// Expects heroMugshots to hold at least three slots, filled in argument order.
  /// </summary>
  public void Initialize(HUDCharacter pHUDCharacter1, HUDCharacter pHUDCharacter2, HUDCharacter pHUDCharacter3, GameRoundHUD pGameRoundHUD, bool tempDisableHeroSwap = true)
  {
    heroMugshots[0].hudCharacter = pHUDCharacter1;
    heroMugshots[1].hudCharacter = pHUDCharacter2;
    heroMugshots[2].hudCharacter = pHUDCharacter3;

    gameRoundHUD = pGameRoundHUD;

    for (int i = 0; i < heroMugshots.Length; i++)
    {
      // IsNull is checked before IsDead because an empty slot would also read as dead.
      if (heroMugshots[i].hudCharacter.IsNull)
      {
        heroMugshots[i].gameObject.SetActive(false);
      }
      else if (heroMugshots[i].hudCharacter.IsDead)
      {
        // The sprite key is "Mugshot_" plus the internal name with spaces removed, so "Ice Mage"
        // becomes "Mugshot_IceMage".
        heroMugshots[i].mugshotImage.sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_" + heroMugshots[i].hudCharacter.internalName.Replace(" ", string.Empty));
        heroMugshots[i].gameObject.SetActive(true);
        heroMugshots[i].interactable = true;
        // Skips replaying Death when it is already the current state, so repeated Initialize calls
        // don't restart it.
        if (!heroMugshots[i].animator.GetCurrentAnimatorStateInfo(0).IsName("Death"))
        {
          heroMugshots[i].animator.Play("Death");
        }
      }
      else
      {
        heroMugshots[i].mugshotImage.sprite = Singleton<SpriteUtils>.Instance.GetMugshotSprite("Mugshot_" + heroMugshots[i].hudCharacter.internalName.Replace(" ", string.Empty));
        heroMugshots[i].gameObject.SetActive(true);
        heroMugshots[i].animator.Play("Idle");
      }
    }

    if (tempDisableHeroSwap)
    {
      // StartCoroutine runs the coroutine up to its first yield right away, so activeHeroMugshot
      // is set before the skill setup below reads it.
      StartCoroutine(EnableCharacterSwitchingButtons(Gameplay.HERO_SWAP_DISABLED_DELAY));
    }
    else
    {
      StartCoroutine(EnableCharacterSwitchingButtons(0.0f));
    }

    if (myAnimator == null)
    {
      myAnimator = gameObject.GetComponent<Animator>();
    }

    skillsGroup.alpha = 1.0f;
    if (activeHeroMugshot != null && !activeHeroMugshot.hudCharacter.IsDead)
    {
      heroSkill1Image.sprite = Singleton<SpriteUtils>.Instance.GetSkillSprite(activeHeroMugshot.hudCharacter.character.SkillData1.fileName);
      heroSkill2Image.sprite = Singleton<SpriteUtils>.Instance.GetSkillSprite(activeHeroMugshot.hudCharacter.character.SkillData2.fileName);
      heroSkill3Image.sprite = Singleton<SpriteUtils>.Instance.GetSkillSprite(activeHeroMugshot.hudCharacter.character.SkillData3.fileName);

      var colorBlock = heroSkill1.colors;
      // Disabled skill buttons get a white tint at half alpha. The first button's colour block is
      // copied to all three.
      colorBlock.disabledColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
      heroSkill1.colors = colorBlock;
      heroSkill2.colors = colorBlock;
      heroSkill3.colors = colorBlock;
    }

    UpdateBars();
  }

  public void UpdateActiveHero()
  {
    activeHeroMugshot = null;
    inactiveHeroMugshots.Clear();

    for (int i = 0; i < heroMugshots.Length; i++)
    {
      // The active slot is the one whose character equals the first entry of ActivePlayers; every
      // other slot becomes inactive.
      if (heroMugshots[i].hudCharacter.character == Singleton<GameManager>.Instance.currentGameplay.ActivePlayers[0])
      {
        activeHeroMugshot = heroMugshots[i];
      }
      else
      {
        inactiveHeroMugshots.Add(heroMugshots[i]);
      }
    }
  }

  private IEnumerator EnableCharacterSwitchingButtons(float time)
  {
    UpdateActiveHero();

    // The active mugshot stays visible, but its Button component is disabled so it can't be
    // pressed, and it is dimmed to the active alpha.
    activeHeroMugshot.countdownText.gameObject.SetActive(false);
    activeHeroMugshot.countdownImage.gameObject.SetActive(false);
    activeHeroMugshot.interactable = true;
    activeHeroMugshot.button.enabled = false;
    activeHeroMugshot.alpha = Gameplay.ACTIVE_HERO_MUGSHOT_ALPHA;

    List<HeroMugshot> countdownHeroMugshots = new List<HeroMugshot>(2);
    for (int i = 0; i < inactiveHeroMugshots.Count; i++)
    {
      inactiveHeroMugshots[i].alpha = 1.0f;

      // Only living, non-empty inactive heroes get a countdown; dead and empty slots just have
      // their countdown widgets hidden.
      if (!inactiveHeroMugshots[i].hudCharacter.IsDead && !inactiveHeroMugshots[i].hudCharacter.IsNull)
      {
        countdownHeroMugshots.Add(inactiveHeroMugshots[i]);
      }
      else
      {
        inactiveHeroMugshots[i].countdownText.gameObject.SetActive(false);
        inactiveHeroMugshots[i].countdownImage.gameObject.SetActive(false);
      }
    }

    for (int i = 0; i < countdownHeroMugshots.Count; i++)
    {
      countdownHeroMugshots[i].countdownText.gameObject.SetActive(true);
      countdownHeroMugshots[i].countdownImage.gameObject.SetActive(true);
      countdownHeroMugshots[i].interactable = false;
      countdownHeroMugshots[i].button.enabled = true;
    }

    float currentTime = 0.0f;
    // The first frame's delta is counted before the loop unless the game is paused.
    if (!Singleton<GameManager>.Instance.currentGameplay.IsPaused)
    {
      currentTime += Time.deltaTime;
    }

    while (currentTime < time)
    {
      // Rounds up the whole seconds left. For time 3: at 0.4 it shows (int)3.6 = 3, and at 2.5 it
      // shows (int)1.5 = 1, so the display never reads 0. The fill drains from 1 toward 0. With
      // time 0 the loop is skipped, so the division is never reached.
      int timeLeft = (int)(time - currentTime + 1);

      float percentageLeft = (time - currentTime) / time;

      for (int i = 0; i < countdownHeroMugshots.Count; i++)
      {
        countdownHeroMugshots[i].countdownText.text = timeLeft.ToString();
        countdownHeroMugshots[i].countdownImage.fillAmount = percentageLeft;
      }

      yield return 0;

      // Stops if gameplay ended during the wait; the countdown buttons then stay locked.
      if (Singleton<GameManager>.Instance.currentGameplay == null)
      {
        yield break;
      }

      // Paused frames leave the countdown frozen.
      if (!Singleton<GameManager>.Instance.currentGameplay.IsPaused)
      {
        currentTime += Time.deltaTime;
      }
    }

    for (int i = 0; i < countdownHeroMugshots.Count; i++)
    {
      countdownHeroMugshots[i].countdownText.gameObject.SetActive(false);
      countdownHeroMugshots[i].countdownImage.gameObject.SetActive(false);
      countdownHeroMugshots[i].interactable = true;
    }
  }

  public void OnDisable()
  {
    // KillAll stops every DOTween tween in the scene, not only this HUD's.
    DOTween.KillAll(false);
  }

  public void UpdateBars()
  {
    if (activeHeroMugshot != null)
    {
      UpdateHealthBar();
      UpdateManaBar();
    }
  }

  public void UpdateHealthBar()
  {
    bool lowHealth = false;
    for (int i = 0; i < heroMugshots.Length; i++)
    {
      if (heroMugshots[i].hudCharacter.IsDead)
      {
        heroMugshots[i].healthSlider.value = 0.0f;
      }
      else
      {
        heroMugshots[i].healthSlider.value = heroMugshots[i].hudCharacter.character.Health / heroMugshots[i].hudCharacter.character.totalHealth;

        // lowHealth is set if any living slot sits above 0 and at or below 25 percent. It selects
        // the LowHealthWarning animation; every branch leaves skillsGroup fully opaque.
        if (heroMugshots[i].healthSlider.value <= 0.25f && heroMugshots[i].healthSlider.value > 0.0f)
        {
          lowHealth = true;
          skillsGroup.alpha = 1.0f;
        }
        else if (heroMugshots[i].healthSlider.value <= 0.0f)
        {
          skillsGroup.alpha = 1.0f;
        }
        else
        {
          skillsGroup.alpha = 1.0f;
        }
      }
    }
    myAnimator.Play(lowHealth ? "LowHealthWarning" : "Idle");
  }

  public void UpdateManaBar()
  {
    // The segment count is totalMana divided by MANA_PER_BAR, truncated, so 250 over 100 gives 2.
    // Segments are shown even when the active hero is dead.
    ShowManaBars((int)(activeHeroMugshot.hudCharacter.character.totalMana / Gameplay.MANA_PER_BAR));

    // For a dead active hero, the slider, text and skill buttons keep their last state.
    if (activeHeroMugshot.hudCharacter.IsDead)
    {
      return;
    }

    if (activeHeroMugshot.hudCharacter.character.Mana / activeHeroMugshot.hudCharacter.character.totalMana < manaSlider.value)
    {
      DOTween.Kill(manaSlider.value);
      manaSlider.value = activeHeroMugshot.hudCharacter.character.Mana / activeHeroMugshot.hudCharacter.character.totalMana;
    }
    else
    {
      DOTween.Kill(manaSlider.value);
      manaSlider.value = activeHeroMugshot.hudCharacter.character.Mana / activeHeroMugshot.hudCharacter.character.totalMana;
    }

    var textColor = textMana.color;
    // Text alpha follows the slider: empty gives -0.15, which is transparent; full gives 1.0; and
    // it reaches 0 at about 0.13 filled.
    textColor.a = -0.15f + (manaSlider.value * 1.15f);
    textMana.color = textColor;

    if (activeHeroMugshot.hudCharacter.character.IsSkillReady(1))
    {
      heroSkill1.interactable = true;

      // A ready skill pulses its button to 1.15 scale over 0.5 seconds, yoyo-looping 9999 times. A
      // button that is not ready has its pulse completed and its scale reset to one.
      if (skill1Tweener == null || !skill1Tweener.IsActive())
      {
        skill1Tweener = heroSkill1.transform.DOScale(Vector3.one * 1.15f, 0.5f).SetLoops(9999, LoopType.Yoyo);
      }
    }
    else
    {
      heroSkill1.interactable = false;
      skill1Tweener.Complete();
      heroSkill1.transform.localScale = Vector3.one;
    }

    if (activeHeroMugshot.hudCharacter.character.IsSkillReady(2))
    {
      heroSkill2.interactable = true;

      if (skill2Tweener == null || !skill2Tweener.IsActive())
      {
        skill2Tweener = heroSkill2.transform.DOScale(Vector3.one * 1.15f, 0.5f).SetLoops(9999, LoopType.Yoyo);
      }
    }
    else
    {
      heroSkill2.interactable = false;
      skill2Tweener.Complete();
      heroSkill2.transform.localScale = Vector3.one;
    }

    if (activeHeroMugshot.hudCharacter.character.IsSkillReady(3))
    {
      heroSkill3.interactable = true;

      if (skill3Tweener == null || !skill3Tweener.IsActive())
      {
        skill3Tweener = heroSkill3.transform.DOScale(Vector3.one * 1.15f, 0.5f).SetLoops(9999, LoopType.Yoyo);
      }
    }
    else
    {
      heroSkill3.interactable = false;
      skill3Tweener.Complete();
      heroSkill3.transform.localScale = Vector3.one;
    }
  }

  public void ShowManaBars(int numOfBars)
  {
    // Grows the pool by cloning until it has enough bars, then enables the first numOfBars and
    // disables the rest. Extra bars are never destroyed.
    while (numOfBars > manaBarGameObjects.Count)
    {
      InstantiateManaBar();
    }

    for (int i = 0; i < manaBarGameObjects.Count; i++)
    {
      if (i < numOfBars)
      {
        manaBarGameObjects[i].SetActive(true);
      }
      else
      {
        manaBarGameObjects[i].SetActive(false);
      }
    }
  }

  public void InstantiateManaBar(bool active = true)
  {
    // SetParent with false keeps the clone's local transform; scale and rotation are then reset so
    // it matches its siblings.
    GameObject temp = Instantiate(manaBarGameObjects[0]);
    temp.transform.SetParent(manaBarParent, false);
    temp.transform.localScale = Vector3.one;
    temp.transform.localRotation = Quaternion.identity;
    temp.SetActive(active);

    manaBarGameObjects.Add(temp);
  }

  /// <summary>
  /// Start sets every glow's alpha to zero, so the glows are hidden until this fades them in.
  /// </summary>
  public void ShowManaGlows()
  {
    for (int i = 0; i < manaGlows.Length; i++)
    {
      manaGlows[i].FadeIn();
    }
  }

  public void HideManaGlows()
  {
    for (int i = 0; i < manaGlows.Length; i++)
    {
      manaGlows[i].FadeOut();
    }
  }
}
