namespace Utilities
{
	/// <summary>The splash screen's fade state.</summary>
	public enum FadeStatus
	{
		FadeIn,
		FadeWaiting,
		FadeOut,
		Paused
	}
}
