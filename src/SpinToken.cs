/*
 * Hides the cross overlay on start, if one is assigned.
 */
using UnityEngine;
using TMPro;

public class SpinToken : MonoBehaviour
{
    public GameObject crossContainer;
    public TextMeshProUGUI freePlayText;

    void Start()
    {
        if (crossContainer != null)
        {
            crossContainer.SetActive(false);
        }
    }
}
