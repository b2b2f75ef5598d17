/*
 * Shows an upgrade as two overlaid sliders: sliderFilled marks the current value and sliderNew
 * marks the current value plus the increase. Each property setter writes straight into the
 * sliders. CurrentValue re-applies IncreaseValue, so sliderNew stays at the sum. Initialize sets
 * the maximum first, then tweens both values.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIUpgradeSlider : MonoBehaviour {

    public Slider sliderFilled;
    public Slider sliderNew;

    float _currentValue;
    float _increaseValue;
    float _maxValue = 1;

    public float MaxValue {
        get{ return _maxValue; }
        set{
            _maxValue = value;

            sliderFilled.maxValue = _maxValue;
            sliderNew.maxValue = _maxValue;
        }
    }

    public float CurrentValue {
        get{ return _currentValue; }
        set{
            _currentValue = value;

            sliderFilled.value = _currentValue;

            // Reassigning the stored increase moves sliderNew along whenever the current value
            // changes, so sliderNew keeps showing current plus increase.
            IncreaseValue = _increaseValue;
        }
    }

    public float IncreaseValue {
        get{ return _increaseValue;  }
        set{
            _increaseValue = value;

            sliderNew.value = _currentValue + _increaseValue;
        }
    }

    public void Initialize(float pMaxValue, float pCurrentValue, float pCompareToValue){
        MaxValue = pMaxValue;

        DOTween.To(()=>CurrentValue, x=>CurrentValue = x, pCurrentValue, 0.43f);
        // The increase is the gap between the two inputs. For example, current 3 and compare 5
        // give an increase of 2, so sliderNew settles at 5. Both tweens start at once, with
        // different durations.
        DOTween.To(()=>IncreaseValue, x=>IncreaseValue = x, pCompareToValue - pCurrentValue, 0.73f );
    }
}
