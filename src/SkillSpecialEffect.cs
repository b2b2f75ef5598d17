/// <summary>A skill's extra effect on its targets, parsed by name from the skills CSV.</summary>
public enum SkillSpecialEffect
{
	None = 0,
	Freeze
}
