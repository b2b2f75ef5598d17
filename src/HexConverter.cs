using UnityEngine;

namespace Utilities
{
	/// <summary>Colour to the RRGGBB hex text of rich-text colour tags.</summary>
	public static class HexConverter
	{
		public static string ColorToHex(Color pColor)
		{
			return ToByte(pColor.r).ToString("X2") + ToByte(pColor.g).ToString("X2") + ToByte(pColor.b).ToString("X2");
		}

		private static int ToByte(float pValue)
		{
			return Mathf.RoundToInt(Mathf.Clamp01(pValue) * 255f);
		}
	}
}
