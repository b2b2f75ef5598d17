/*
 * Recolors every Text, TextMeshProUGUI and Image under the button, its own included, to the
 * disabled color while it is not interactable and back to their recorded colors when it is. It
 * also shrinks the button on press and springs it back on release with DOTween. Start records
 * colors and scale, and the state-transition override drives both the tweens and the recoloring.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

/// <summary>
/// To make all texts the same subcolor and same with the button color
/// Also the color changes depends on the interactable mode and state
/// </summary>
public class ExtendedButton : Button {

    /// <summary>
    /// Each color array is filled in Start and matches its component array index for index, which
    /// updateUIColor relies on.
    /// </summary>
    private Text[] texts;
    private Color[] originalTextColors;

    private TextMeshProUGUI[] textMeshProtexts;
    private Color[] originalTextMeshProColors;

    private Image[] images;
    private Color[] originalImageColors;

    /// <summary>
    /// State from the previous transition, so a press starting can be told apart from a press
    /// ending.
    /// </summary>
    private SelectionState _curState;
    /// <summary>
    /// Starting true means a button that begins interactable is not recolored until that changes.
    /// </summary>
    private bool usingInteractableTextColour = true;
    private Vector3 _defaultScale = Vector3.one;

    void Start() {
        texts = GetComponentsInChildren<Text> ();
        if (texts != null) {
            originalTextColors = new Color[texts.Length];
            for (int i = 0; i < originalTextColors.Length; i++) {
                originalTextColors [i] = texts [i].color;
            }
        }

        textMeshProtexts = GetComponentsInChildren<TextMeshProUGUI> ();
        if (textMeshProtexts != null) {
            originalTextMeshProColors = new Color[textMeshProtexts.Length];
            for (int i = 0; i < originalTextMeshProColors.Length; i++) {
                originalTextMeshProColors [i] = textMeshProtexts [i].color;
            }
        }

        images = GetComponentsInChildren<Image> ();
        if (images != null) {
            originalImageColors = new Color[images.Length];
            for (int i = 0; i < originalImageColors.Length; i++) {
                originalImageColors [i] = images [i].color;
            }
        }
            
        // The scale is captured after this call, so both tweens scale relative to the scale at
        // start.
        updateUIColor ();
        _defaultScale = this.transform.localScale;
    }

    protected override void DoStateTransition(SelectionState state, bool instant) {
        if(transition != Transition.None) {
            // Leaving Pressed always plays the release tween, but the shrink only plays when
            // entering Pressed from Normal or Highlighted.
            if (state != SelectionState.Pressed && _curState == SelectionState.Pressed) {
                PlayUpPressAnim();
            } else if (state == SelectionState.Pressed && (_curState == SelectionState.Normal || _curState == SelectionState.Highlighted)) {
                PlayDownPressAnim();
            }
        }
            
        _curState = state;
        base.DoStateTransition(state, instant);

        // Recolors only when interactability flipped since the last applied colors, not on every
        // hover or press.
        if(base.interactable != usingInteractableTextColour) {
            updateUIColor ();
        }
    }

    /// <summary>
    /// Disabled mode assigns disabledColor directly rather than tinting over the recorded colors.
    /// The null checks let this run before Start has filled the arrays.
    /// </summary>
    private void updateUIColor() {
        if (base.interactable) {
            if (texts != null) {
                for (int i = 0; i < texts.Length; i++) {
                    texts [i].color = originalTextColors [i];
                }
            }

            if (textMeshProtexts != null) {
                for (int i = 0; i < textMeshProtexts.Length; i++) {
                    textMeshProtexts [i].color = originalTextMeshProColors [i];
                }
            }

            if (images != null) {
                for (int i = 0; i < images.Length; i++) {
                    images [i].color = originalImageColors [i];
                }
            }
        } else {
            if (texts != null) {
                for (int i = 0; i < texts.Length; i++) {
                    texts [i].color = base.colors.disabledColor;
                }
            }

            if (textMeshProtexts != null) {
                for (int i = 0; i < textMeshProtexts.Length; i++) {
                    textMeshProtexts [i].color = base.colors.disabledColor;
                }
            }

            if (images != null) {
                for (int i = 0; i < images.Length; i++) {
                    images [i].color = base.colors.disabledColor;
                }
            }
        }

        usingInteractableTextColour = base.interactable;
    }

    private void PlayDownPressAnim() {
        // Completing any running tween first makes the new one start from its end scale. With a
        // default scale of 2, a cut-short release jumps to 2, then shrinks to 1.8 over 0.5 s.
        this.transform.DOKill (complete: true);
        this.transform.DOScale (0.9f * _defaultScale, 0.5f);
    }

    private void PlayUpPressAnim() {
        this.transform.DOKill (complete: true);
        this.transform.DOScale (1f * _defaultScale, 0.25f).SetEase (Ease.OutBack);
    }
}
