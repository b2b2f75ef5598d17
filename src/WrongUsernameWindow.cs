/*
 * Closes the wrong-username window when its close button is pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WrongUsernameWindow : Panel
{
    public void BtnAction_Close()
    {
        PopScreen();
    }
}
