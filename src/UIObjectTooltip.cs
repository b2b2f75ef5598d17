using UnityEngine;

public class UIObjectTooltip : MonoBehaviour
{
    public GameObject objTipToDisplay;

    private bool _isJustToggled;
    
    public void BtnAction_ToggleToolTip()
    {
        objTipToDisplay.SetActive(!objTipToDisplay.activeSelf);
        _isJustToggled = true; //This prevents the parent menu closing the tool tip via the interface state manager.
    }

    public void Update()
    {
        if (!_isJustToggled && Input.GetMouseButtonUp(0)) //The global input control
        {
            objTipToDisplay.SetActive(false); // The tool tip now closes
        }

        _isJustToggled = false;
    }
}
