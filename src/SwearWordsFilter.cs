using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Finds the words of the swear-word list (CSVLoader.LoadAllSwearWords, word to replacement) in a
/// text, whatever their case, and masks each with its replacement (or asterisks when it has none).
/// </summary>
public static class SwearWordsFilter
{
	private static Dictionary<string, string> _swearWords;

	public static bool CheckForSwearWords(ref string pText)
	{
		if (_swearWords == null)
			_swearWords = CSVLoader.LoadAllSwearWords();
		if (string.IsNullOrEmpty(pText))
			return false;
		bool found = false;
		foreach (KeyValuePair<string, string> entry in _swearWords)
		{
			string word = entry.Key.Trim();
			if (word.Length == 0) continue;
			Regex regex = new Regex(Regex.Escape(word), RegexOptions.IgnoreCase);
			if (!regex.IsMatch(pText)) continue;
			found = true;
			string mask = entry.Value.Trim();
			pText = regex.Replace(pText, mask.Length > 0 ? mask : new string('*', word.Length));
		}
		return found;
	}
}
