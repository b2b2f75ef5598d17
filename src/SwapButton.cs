using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Toggles a button between two sprite sets (background sprite and child image sprite) for button toggling.
/// </summary>

[RequireComponent(typeof(Button))]
public class SwapButton : MonoBehaviour
{
    private Button _buttonComponent;
    private Image _imageComponent;

    private Sprite _firstBackgroundSprite;
    private Sprite _firstChildImageSprite;

    private bool _secondaryStateIsActive;

    //The sprite that you want for the secondary state
    public Sprite secondaryBackgroundSprite;

    //The child image's secondary sprite
    public Sprite secondChildImageSprite;

    //The button's child image reference
    public Image childImage;

    public bool secondaryStateIsActive
    {
        get { return _secondaryStateIsActive; }
        set
        {
            _secondaryStateIsActive = value;
            //Issue found, swapped 'secondaryStateIsActive' set to true which triggers Swap to original and reverse
            if (secondaryStateIsActive)
            {
                SwapToOriginalState();
            }
            else
            {
                SwapToSecondaryState();
            }
        }
    }

    void Awake()
    {
        _buttonComponent = GetComponent<Button>();
        _imageComponent = GetComponent<Image>();

        if (_buttonComponent)
        {
            _firstChildImageSprite = childImage.sprite;
            _firstBackgroundSprite = _imageComponent.sprite;
        }

        _secondaryStateIsActive = false;
    }

    public void SwapToOriginalState()
    {
        if (_imageComponent)
        {
            _imageComponent.sprite = _firstBackgroundSprite;
        }
        if (childImage)
        {
            childImage.sprite = _firstChildImageSprite;
        }
    }

    public void SwapToSecondaryState()
    {
        if (_imageComponent)
        {
            _imageComponent.sprite = secondaryBackgroundSprite;
        }
        if (childImage)
        {
            childImage.sprite = secondChildImageSprite;
        }
    }
}
