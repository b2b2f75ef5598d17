/// <summary>
/// Holds the player on one tutorial step until they select an enemy. CanStartStep looks up the
/// scene's Gameplay and an EnemyCharacter. StepStarting pauses enemy actions, disables player mana,
/// hides the castle heart and points a world tracker at that enemy, and StepEnding undoes each of
/// these.
/// </summary>
public class Part2Step2TutorialPanel : TutorialPanel
{
    private Gameplay gameplay;
    private EnemyCharacter enemy;
    
    protected override void StepStarting() {
        gameplay.PauseEnemyActions(true);
        gameplay.DisablePlayerMana(true);
        gameplay.castleHeart.gameObject.SetActive(false);
        // EndStep runs when onEnemySelected fires, and StepEnding unsubscribes it again.
        gameplay.onEnemySelected += this.EndStep;
        WorldTutorialObjectTracker worldTutorialObjectTracker = base.GetComponentInChildren<WorldTutorialObjectTracker>();
        if (worldTutorialObjectTracker != null) {
            worldTutorialObjectTracker.SetTarget(this.enemy.gameObject);
        }
    }
    
    protected override void StepEnding() {
        gameplay.PauseEnemyActions(false);
        gameplay.DisablePlayerMana(false);
        gameplay.castleHeart.gameObject.SetActive(true);
        gameplay.onEnemySelected -= this.EndStep;
    }
    
    protected override bool CanStartStep() {
        this.gameplay = FindObjectOfType<Gameplay>();
        if (this.gameplay == null) {
            return false;
        }
        this.enemy = FindObjectOfType<EnemyCharacter>();
        if (this.enemy == null) {
            return false;
        }
        return true;
    }
}
