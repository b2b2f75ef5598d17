/// <summary>
/// Ends a step once none of the enemies found at start is left alive. CanStartStep stores the
/// EnemyCharacters present at that moment, StepStarting disables mana and hides the castle heart,
/// and Update polls the stored list every frame while active.
/// </summary>
public class Part2Step3TutorialPanel : TutorialPanel
{
    private Gameplay gameplay;
    private EnemyCharacter[] enemyChars = new EnemyCharacter[0];
    
    protected override void StepStarting() {
        gameplay.DisablePlayerMana(true);
        gameplay.castleHeart.gameObject.SetActive(false);
    }
    
    protected override void StepEnding() {
        gameplay.DisablePlayerMana(false);
        gameplay.castleHeart.gameObject.SetActive(true);
    }
    
    private void Update() {
        if (this.isActive) {
            bool flag = true;
            EnemyCharacter[] array = this.enemyChars;
            foreach (EnemyCharacter enemyCharacter in array) {
                // Unity's overloaded null check treats destroyed enemies as gone, so the step ends
                // once each stored enemy is destroyed or IsDead. Enemies spawned after
                // CanStartStep are never checked.
                if (enemyCharacter != null && !enemyCharacter.IsDead) {
                    flag = false;
                }
            }
            if (flag) {
                this.EndStep();
            }
        }
    }
    
    protected override bool CanStartStep() {
        this.gameplay = FindObjectOfType<Gameplay>();
        if (this.gameplay == null) {
            return false;
        }
        this.enemyChars = FindObjectsOfType<EnemyCharacter>();
        if (this.enemyChars == null || this.enemyChars.Length == 0) {
            return false;
        }
        return true;
    }
}
