/*
 * Tweens a CanvasGroup's alpha to 1 or 0 over fadeTime seconds, or sets it at once. All three
 * calls first kill the single stored tween, so a new fade or a direct set replaces a running fade
 * instead of fighting it.
 */
using UnityEngine;


using DG.Tweening;

public class CanvasGroupFader : MonoBehaviour
{
    public CanvasGroup canvasGroup;
	
    /// <summary>
    /// Holds only the latest fade and is replaced on every FadeIn or FadeOut.
    /// </summary>
    private Tweener tweener;

    public float fadeTime = 1f;

    /// <summary>
    /// Fade in the canvas group
    /// </summary>
    public void FadeIn()
    {
        tweener.Kill();

        tweener = DOTween.To(() =>
        {
            return canvasGroup.alpha;
        },
        x =>
        {
            canvasGroup.alpha = x;
        },
        1f, 
        fadeTime);
    }

    /// <summary>
    /// Fade out the canvas group
    /// </summary>
    public void FadeOut()
    {
        tweener.Kill();

        tweener = DOTween.To(() =>
        {
            return canvasGroup.alpha;
        },
        x =>
        {
            canvasGroup.alpha = x;
        },
        0f, 
        fadeTime);
    }

    /// <summary>
    /// Set the CanvasGroup Alpha directly
    /// </summary>
    public void SetAlpha(float alpha)
    {
        tweener.Kill();

        canvasGroup.alpha = alpha;
    }
}
