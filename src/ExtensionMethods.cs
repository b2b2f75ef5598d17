using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace ExtensionMethods
{
	/// <summary>The game's own extensions: currency amounts as text and scroll-view positioning.</summary>
	public static class ExtensionMethods
	{
		/// <summary>An amount with thousands separators, e.g. 1234567 as "1,234,567".</summary>
		public static string ToCurrencyString(this int pValue)
		{
			return UnityMathLib.Collection.ToCurrencyString(pValue);
		}

		/// <summary>As for int, keeping up to two decimals (prices such as 4.99).</summary>
		public static string ToCurrencyString(this float pValue)
		{
			return pValue.ToString("#,0.##", CultureInfo.InvariantCulture);
		}

		/// <summary>Scrolls horizontally so that the item's left edge is at the view's left edge.</summary>
		public static void LeftAlign(this ScrollRect pScrollRect, RectTransform pItem)
		{
			RectTransform content = pScrollRect.content;
			float scrollable = content.rect.width - ((RectTransform)pScrollRect.transform).rect.width;
			if (scrollable <= 0f) return;
			float itemLeft = content.InverseTransformPoint(pItem.position).x - pItem.rect.width * pItem.pivot.x - content.rect.x;
			pScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(itemLeft / scrollable);
		}

		/// <summary>The vertical normalized position (0 = bottom) that centres the item in the view.</summary>
		public static float CalculateVerticalNormalizedPosition(this ScrollRect pScrollRect, Transform pItem)
		{
			RectTransform content = pScrollRect.content;
			float viewHeight = ((RectTransform)pScrollRect.transform).rect.height;
			float scrollable = content.rect.height - viewHeight;
			if (scrollable <= 0f) return 0f;
			float itemFromBottom = content.InverseTransformPoint(pItem.position).y - content.rect.y;
			return Mathf.Clamp01((itemFromBottom - viewHeight * 0.5f) / scrollable);
		}
	}
}
