/// <summary>
/// An enemy character type that adds nothing to EnemyCharacter.
/// </summary>
public class SnapDragon : EnemyCharacter
{
}
