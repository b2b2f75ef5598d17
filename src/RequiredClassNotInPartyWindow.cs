/*
 * Panel shown when a level needs a hero class not in the party. Initialize stores the required
 * hero and the level start window, sets the element icon and class name, and picks recruit or add
 * wording from the hero's recruit state. The button starts a coroutine that pops this screen, then
 * either recruits the hero for free and notifies the level start window, or selects the hero in
 * that window's mugshot reel.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;

public class RequiredClassNotInPartyWindow : Panel
{
    public Image classIcon;

    public TMPro.TextMeshProUGUI classRequiredText;
    public TMPro.TextMeshProUGUI buttonText;
    public TMPro.TextMeshProUGUI infoText;

    [Space(10)]
    public string addButtonText;
    public string addInfoText;

    public string recruitButtonText;
    public string recruitInfoText;

    private CharacterData requiredHero;
    private LevelStartWindow levelStartWindow;

    /// <summary>
    /// Set on the first click and never cleared, so later clicks on this instance start no second
    /// coroutine.
    /// </summary>
    private bool isTransitioning = false;

    public void BtnAction_Recruit() {
        if (isTransitioning == false) {
            isTransitioning = true;
            // The coroutine runs on the menu manager, so it keeps going if this panel's object is
            // disabled or destroyed when the screen is popped.
            Singleton<MenuManager>.Instance.StartCoroutine(__SelectRequiredHero());
        }
    }

    /// <summary>
    /// Needs Initialize to have run first, since requiredHero and levelStartWindow are read here.
    /// </summary>
    public IEnumerator __SelectRequiredHero() {

        yield return Singleton<MenuManager>.Instance.PopScreen(true);

        // A locked hero is recruited directly only when its instant unlock-and-recruit cost is
        // zero.
        if (requiredHero.charState == RecruitState.Locked && requiredHero.InstantUnlockAndRecruitCost == 0) {
            Singleton<GameManager>.Instance.RecruitCharacter(requiredHero, false, true, false);
            levelStartWindow.OnRequiredHeroRecruited(requiredHero);
        }
        else if (requiredHero.charState == RecruitState.Unlocked && requiredHero.RecruitHeroCost == 0) {
            Singleton<GameManager>.Instance.RecruitCharacter(requiredHero, false, true, false);
            levelStartWindow.OnRequiredHeroRecruited(requiredHero);
        }
        else if (Singleton<GameManager>.Instance.playerData.IsPartyMember(requiredHero.id) == false) {

            HeroReelObject reelObject = levelStartWindow.heroMugshots.Find(x => x.myCharacterData.id == requiredHero.id);

            // Find returns null when no mugshot matches, and Unity's bool conversion then skips
            // the selection.
            if (reelObject) {
                levelStartWindow.SelectHero(reelObject, true);
            }
        }
    }

    public void Initialize(CharacterData pCharacterRequired, LevelStartWindow pLevelStartWindow) {

        // Icon
        classIcon.sprite = SpriteUtils.Instance.GetGeneralSprite("StrengthElement_" + pCharacterRequired.elementType);

        // Class required text.
        classRequiredText.text = pCharacterRequired.classType.ToString();

        //Store character.
        requiredHero = pCharacterRequired;
        levelStartWindow = pLevelStartWindow;

        // Locked and unlocked heroes get the recruit texts; any other state gets the add texts,
        // set in the inspector.
        if (requiredHero.charState == RecruitState.Locked || requiredHero.charState == RecruitState.Unlocked)
        {
            buttonText.text = recruitButtonText;
            infoText.text = recruitInfoText;
        }
        else
        {
            buttonText.text = addButtonText;
            infoText.text = addInfoText;
        }

    }
}
