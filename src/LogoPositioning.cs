namespace Utilities
{
	/// <summary>How the splash logo is placed: stretched over the screen, or centred at its own size.</summary>
	public enum LogoPositioning
	{
		Fill,
		Center
	}
}
