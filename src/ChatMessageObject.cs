/*
 * Fills one chat row: the sender's name in the given color at full opacity, the message text, and
 * a background in the inverse color.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatMessageObject : MonoBehaviour
{
	public Text lblUserName;

	public Text lblMessage;

	public Text lblTimeStamp;

	public Image userIcon;

	public Image messageBackground;

	public Color userColor;

	public void ChangeMessage(string pUserName, string pMessage, Color pColor)
	{
		lblUserName.text = pUserName;
		lblUserName.color = new Color(pColor.r, pColor.g, pColor.b);
		lblMessage.text = pMessage;
		// Subtraction also affects alpha (1 − 0.65), which the next line overwrites with 0.8. A
		// color of (0.5, 0.7, 0.4) gives a background of (0.5, 0.3, 0.6).
		messageBackground.color = Color.white - pColor;
		messageBackground.color = new Color(messageBackground.color.r, messageBackground.color.g, messageBackground.color.b, 0.8f);
	}
}
