/*
 * Keeps a child canvas at a fixed sorting offset from a main canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasSortingOffset : MonoBehaviour
{
    public Canvas mainCanvas;
    public Canvas childCanvas;

    int originalSortingOrder;

    void Awake()
    {
        originalSortingOrder = childCanvas.sortingOrder;
    }

    public void ApplyOffset()
    {
        // The offset is captured in Awake, so repeated calls never stack.
        childCanvas.sortingOrder = mainCanvas.sortingOrder + originalSortingOrder;
    }
}
