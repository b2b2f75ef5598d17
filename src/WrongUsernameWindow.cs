using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WrongUsernameWindow : Panel
{
    public void BtnAction_Close()
    {
        PopScreen();
    }
}
