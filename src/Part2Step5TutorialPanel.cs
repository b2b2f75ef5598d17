/// <summary>
/// Ends the step only when a game round finishes with a win. StepStarting subscribes to
/// Gameplay.onEndGameRound, a lost round leaves the step running, and StepEnding unsubscribes.
/// </summary>
public class Part2Step5TutorialPanel : TutorialPanel
{
    private Gameplay gameplay;
    
    protected override void StepStarting() {
        this.gameplay.onEndGameRound += this.onEndGameRound;
    }
    
    protected override void StepEnding() {
        this.gameplay.onEndGameRound -= this.onEndGameRound;
    }
    
    protected override bool CanStartStep() {
        this.doDisableAllSelectables = false;
        this.gameplay = FindObjectOfType<Gameplay>();
        if (this.gameplay == null) {
            return false;
        }
        return true;
    }
    
    private void onEndGameRound(bool pRoundWon) {
        if (pRoundWon) {
            this.EndStep();
        }
    }
}
