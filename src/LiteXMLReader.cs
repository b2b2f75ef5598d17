//http://stackoverflow.com/questions/2864649/tiniest-xml-parser-ever
//http://stackoverflow.com/questions/5250982/a-good-xml-lightweight-solution-for-c-sharp-and-unity3d
using System;

/// <summary>
/// Walks a string tag by tag. Each Read moves to the next '&lt;', takes the name up to the first
/// space or '&gt;', and marks closing tags. For an opening tag, it stores the trimmed text up to
/// the next '&lt;' in content.
/// </summary>
public class LiteXMLReader
{
	public bool isOpeningTag;
	private int index;
	public string tagName = string.Empty;
	public string content = string.Empty;
	private string xmlString = string.Empty;
	
	public LiteXMLReader(string newXmlString)
	{
		xmlString = newXmlString;
	}
	
	private int IndexOf(char pChar, int pIndex)
	{
		for(int i = pIndex; i < xmlString.Length; i++ )
		{
			if(xmlString[i] == pChar) 
				return i;	
		}
		
		return -1;
	}
	
	public bool Read()
	{
		// Once index becomes -1 it stays there, so every later Read returns false.
		if(index > -1)	
			index = xmlString.IndexOf("<", index);
		
		if(index == -1) 
			return false;
		
		index++;
		int right = IndexOf('>', index); // if it's a self closing tag
		int space = IndexOf(' ', index); // if it has attributes
		if(space == -1 || right < space) 
			space = right;
		
		if(right == -1) 
			return false;
		
		// For <item id='3'>Sword</item>, the name is item, index moves to the '>' at position 12,
		// and content is the 5 characters from position 13, Sword. The next Read gives item as a
		// closing tag.
		tagName = xmlString.Substring(index, space-index);
		index = right;
		
		if(tagName.StartsWith("/"))
		{
			isOpeningTag = false;
			tagName = tagName.Remove(0, 1);	
		}
		else
			isOpeningTag = true;
		
		// Closing tags leave content holding the previous opening tag's text.
		if(isOpeningTag)
		{
			int nextIndex = xmlString.IndexOf("<", index);
			if(nextIndex == -1) 
				return false;
			
			content =  xmlString.Substring(index + 1, nextIndex - index - 1);
			content = content.Trim();
		}
		
		return true;
	}
	
	public bool Read(string endingTag)
	{
		bool read = this.Read();
		// Reaching the closing tag named endingTag returns false, which ends a loop over that
		// element's children.
		if(tagName == endingTag && !isOpeningTag)
			read = false;
		
		return read;	
	}
}
