namespace Utilities
{
	/// <summary>How the game camera behaves on the current screen.</summary>
	public enum GameCameraMode
	{
		Default,
		RTS,
		CastleBuilder,
		BattleReview
	}
}
