/// <summary>
/// Ends as soon as a Gameplay object exists in the scene or the GameRoundHUD found at start has
/// been destroyed. Both are checked every frame while active, and the start and end hooks do
/// nothing.
/// </summary>
public class Part4Step26TutorialPanel : TutorialPanel
{
    private GameRoundHUD gameRoundHUD;

    protected override void StepStarting() {
    }
    
    protected override void StepEnding() {
    }
    
    private void Update() {
        if (this.isActive) {
            if (this.gameRoundHUD == null) {
                this.EndStep();
            } else {
                Gameplay gameplay = FindObjectOfType<Gameplay>();
                if (gameplay != null) {
                    this.EndStep();
                }
            }
        }
    }
    
    protected override bool CanStartStep() {
        this.gameRoundHUD = FindObjectOfType<GameRoundHUD>();
        if (this.gameRoundHUD == null) {
            return false;
        }
        return true;
    }
}
