/*
 * Shows a number with a suffix and, beside it, the signed change from an older value, coloured
 * green for zero or more and red for less. The Value, CompareFromValue and Change setters each
 * redraw their own text. Suffix redraws both. The order of calls in Initialize matters, because
 * the change is computed from the stored value.
 */
using UnityEngine;
using TMPro;

public class UIValueChange : MonoBehaviour {


    public TextMeshProUGUI txtValue;
    public TextMeshProUGUI txtChange;
    public bool isHideOnZero;

    float _value;
    float _compareValue;
    float _change;
    string _suffix = string.Empty;

    static Color COLOR_POSITIVE_CHANGE = new Color(0, 1, 0.24f);
    static Color COLOR_NEGATIVE_CHANGE = new Color(1, 0, 0);

    public float Value {
        get{ return _value;  }
        set{
            _value = value;

            txtValue.text = _value.ToString("0.#;-0.#") + _suffix; // Simple way of hiding decimmal if it's a whole number.

            // With isHideOnZero set, a value of zero deactivates this whole object, not only its
            // text.
            bool showAsActive = !isHideOnZero || (_value != 0);
            gameObject.SetActive(showAsActive);
        }
    }

    public float CompareFromValue {
        get{ return _compareValue; }
        set{
            _compareValue = value;

            // For example, a value of 12 compared from 10 gives a change of 2, which is shown as
            // "(+2)".
            Change = _value - _compareValue;
        }
    }

    public float Change {
        get{ return _change; }
        set{
            _change = value;

            // The first section covers zero and up and the second covers negatives. For example,
            // 2.5 shows "(+2.5)" and -1 shows "(-1)".
            txtChange.text = _change.ToString("(+0.#);(-0.#)");
            txtChange.color = _change >= 0 ? COLOR_POSITIVE_CHANGE : COLOR_NEGATIVE_CHANGE;

            // A zero change would show "(+0)", so it is hidden instead.
            txtChange.gameObject.SetActive(_change != 0);
        }
    }

    public string Suffix {
        get{ return _suffix; }
        set{
            _suffix = value;

            // Re-running both setters redraws the texts, so the new suffix takes effect.
            Value = _value;
            Change = _change;
        }
    }

    // Sets the value to the difference between two values.
    // Shows (+ 100)
    public void Initialize(float pNewValue, float pOldValue, string pSuffix = ""){
        // Value must be set before CompareFromValue, since the change uses the stored value.
        Value = pNewValue;
        CompareFromValue = pOldValue;
        Suffix = pSuffix;
    }
}
