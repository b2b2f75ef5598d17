/*
 * Positions four arrow objects around a square of the given size, scales them uniformly, and
 * records the last size and scale used.
 */
using UnityEngine;

public class BuilderArrows : MonoBehaviour
{

    public GameObject northArrow;
    public GameObject eastArrow;
    public GameObject southArrow;
    public GameObject westArrow;

    public float currentSize;
    public float currentArrowScale;

    public void UpdateArrows( Vector3 pPosition, float pSize, float pArrowScale )
    {
        // Each arrow sits half the size plus 0.25 from the centre along its axis; for example,
        // size 2 puts north at z minus 1.25 and south at z plus 1.25.
        northArrow.transform.position = pPosition - new Vector3( 0, 0, pSize / 2 + 0.25f );
        eastArrow.transform.position = pPosition - new Vector3( pSize / 2 + 0.25f, 0, 0 );
        southArrow.transform.position = pPosition + new Vector3( 0, 0, pSize / 2 + 0.25f );
        westArrow.transform.position = pPosition + new Vector3( pSize / 2 + 0.25f, 0, 0 );

        northArrow.transform.localScale = Vector3.one * pArrowScale;
        eastArrow.transform.localScale = Vector3.one * pArrowScale;
        southArrow.transform.localScale = Vector3.one * pArrowScale;
        westArrow.transform.localScale = Vector3.one * pArrowScale;

        currentSize = pSize;
        currentArrowScale = pArrowScale;
    }
}
