using System.Collections;
using DG.Tweening;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Animates the button depending on the positional state of the scroll rect this animation reads from.
/// </summary>
public class Airship : MonoBehaviour
{
    [Tooltip( "Scroll rect this airship needs to track for animation to work" )]
    public ScrollRect scrollRectToFollow;

    public float yOffset;
    public float animationTime = 0.375f;
    public Ease animationEase;
    public bool alwaysStickToBottom;

    private float __triggerPosition;
    private float __previousContentOffsetY;
    private bool __previousAlwaysStickToBottom;
    private Vector3 __originalScale;

    private IEnumerator __runningScaleDownCoroutine = null;
    private IEnumerator __runningScaleUpCoroutine = null;

    private void Start()
    {
        if ( scrollRectToFollow == null )
        {
            Debug.LogError( "Airship doesn't have a scroll rect to follow." );
        }

        if ( gameObject.transform.localScale == Vector3.one )
        {
            Debug.LogError( "Airships scale is (1, 1, 1). Airship's scale needs to be lower than (1, 1, 1) in order for the animation to work" );
        }

        RectTransform rectTransform = (RectTransform) transform;
        __originalScale = gameObject.transform.localScale;
        __triggerPosition = rectTransform.anchoredPosition.y;
    }

    private void LateUpdate()
    {
        float contentOffsetY = scrollRectToFollow.content.anchoredPosition.y + yOffset;

        if ( alwaysStickToBottom )
        {
            __StickToBottom( -contentOffsetY );
        }
        // If previousAlwaysStickToBottom is false, the content position has changed and the position is at the top
        else if ( __previousAlwaysStickToBottom || ( contentOffsetY != __previousContentOffsetY && contentOffsetY <= 0f ) )
        {
            __StickToBottom( Mathf.Abs( contentOffsetY ) );
        }

        __previousAlwaysStickToBottom = alwaysStickToBottom;
        __previousContentOffsetY = contentOffsetY;
    }

    /// <summary>
    /// Based on the content offset, maintain a fixed position to stick the airship to the bottom.
    /// </summary>
    /// <param name="contentOffsetY">Content's (yOffset) + (Airship's distance to content) </param>
    private void __StickToBottom( float contentOffsetY )
    {
        RectTransform airshipTransform = (RectTransform) transform;
        Vector3 airshipWorldPosition = airshipTransform.anchoredPosition;

        // If alwaysStickToBottom or if we're below the trigger, scroll up and scale up
        if ( alwaysStickToBottom || contentOffsetY > __triggerPosition )
        {
            airshipWorldPosition.y = contentOffsetY;
            __PlayScaleUpAnimation();
        }
        // Otherwise drop down a certain distance and scale down
        else
        {
            airshipWorldPosition.y = __triggerPosition;
            __PlayScaleDownAnimation();
        }

        airshipTransform.anchoredPosition = airshipWorldPosition;
    }

    /// <summary>
    /// Toggles the airship animation based on where the scroll position currently is at
    /// </summary>
    private void __PlayScaleUpAnimation()
    {
        // Stop coroutine execution
        __StopCoroutineIfRunning( ref __runningScaleDownCoroutine );

        if ( __runningScaleUpCoroutine == null && gameObject.transform.localScale != Vector3.one )
        {
            __runningScaleUpCoroutine = __ScaleAirshipUp();
            StartCoroutine( __runningScaleUpCoroutine );
        }
    }    

    /// <summary>
    /// Toggles the airship animation based on where the scroll position currently is at
    /// </summary>
    private void __PlayScaleDownAnimation()
    {
        // Stop coroutine execution
        __StopCoroutineIfRunning( ref __runningScaleUpCoroutine );

        if ( __runningScaleDownCoroutine == null && gameObject.transform.localScale != __originalScale )
        {
            __runningScaleDownCoroutine = __ScaleAirshipDown();
            StartCoroutine( __runningScaleDownCoroutine );
        }
    }

    /// <summary>
    /// Attempts to stop coroutine if it is currently running and sets the reference to null
    /// </summary>
    /// <param name="runningCoroutine">Coroutine run-time behaviour.</param>
    private void __StopCoroutineIfRunning( ref IEnumerator runningCoroutine )
    {
        if ( runningCoroutine != null )
        {
            StopCoroutine( runningCoroutine );
            runningCoroutine = null;
        }
    }

    /// <summary>
    /// Attempt to scale the airship down
    /// </summary>
    /// <returns>The animation</returns>
    private IEnumerator __ScaleAirshipDown()
    {
        yield return gameObject.transform.DOScale( __originalScale, animationTime ).SetEase( animationEase ).WaitForCompletion();
        gameObject.transform.localScale = __originalScale;
    }

    /// <summary>
    /// Attempt to scale the airship up
    /// </summary>
    /// <returns>The animation</returns>
    private IEnumerator __ScaleAirshipUp()
    {
        yield return gameObject.transform.DOScale( Vector3.one, animationTime ).SetEase( animationEase ).WaitForCompletion();
        gameObject.transform.localScale = Vector3.one;
    }
}
