// Stands in for the Unity engine's UI: the selectables (Selectable, Button, Toggle, Slider, InputField) holding their state; pointer events change their selection state.
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
public struct ColorBlock {
	public Color normalColor { get; set; }
	public Color highlightedColor { get; set; }
	public Color pressedColor { get; set; }
	public Color disabledColor { get; set; }
	public float colorMultiplier { get; set; }
	public static ColorBlock defaultColorBlock { get { return new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f }; } }
}
public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {
	public enum Transition { None, ColorTint, SpriteSwap, Animation }
	protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }
	bool m_Interactable = true, m_PointerInside, m_PointerDown;
	Graphic m_TargetGraphic;
	/// <summary>
	/// The transition is fixed at ColorTint and has no setter here, unlike Unity, where it can be
	/// set to None, SpriteSwap or Animation.
	/// </summary>
	public Transition transition { get; } = Transition.ColorTint;
	public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
	public Graphic targetGraphic { get { return m_TargetGraphic ? m_TargetGraphic : (m_TargetGraphic = GetComponent<Graphic>()); } }
	public Image image { get { return targetGraphic as Image; } }
	public bool interactable { get { return m_Interactable; } set { if (m_Interactable == value) return; m_Interactable = value; EvaluateAndTransition(); } }
	// Canvas groups above the selectable can also switch it off.
	public virtual bool IsInteractable() {
		if (!m_Interactable) return false;
		foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>()) if (!g.interactable) return false;
		return true;
	}
	protected SelectionState currentSelectionState { get { return !IsInteractable() ? SelectionState.Disabled : m_PointerDown && m_PointerInside ? SelectionState.Pressed : m_PointerInside ? SelectionState.Highlighted : SelectionState.Normal; } }
	void EvaluateAndTransition() { if (IsActive()) DoStateTransition(currentSelectionState, false); }
	protected virtual void DoStateTransition(SelectionState state, bool instant) {
		if (transition != Transition.ColorTint || targetGraphic == null) return;
		ColorBlock c = colors;
		Color tint = state == SelectionState.Disabled ? c.disabledColor : state == SelectionState.Pressed ? c.pressedColor : state == SelectionState.Highlighted ? c.highlightedColor : c.normalColor;
		// This stub's ColorBlock has no fade duration, so the tint takes effect at once, unlike
		// Unity, which fades over colors.fadeDuration.
		targetGraphic.CrossFadeColor(tint * c.colorMultiplier, 0f, true, true);
	}
	public virtual void OnPointerDown(PointerEventData eventData) { if (IsActive() && IsInteractable()) { m_PointerDown = true; EvaluateAndTransition(); } }
	public virtual void OnPointerUp(PointerEventData eventData) { m_PointerDown = false; EvaluateAndTransition(); }
	public virtual void OnPointerEnter(PointerEventData eventData) { m_PointerInside = true; EvaluateAndTransition(); }
	public virtual void OnPointerExit(PointerEventData eventData) { m_PointerInside = false; EvaluateAndTransition(); }
}
public class Button : Selectable, IPointerClickHandler {
	public class ButtonClickedEvent : UnityEvent {}
	public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	/// <summary>
	/// The eventData is ignored, so a click with any pointer button fires onClick; Unity reacts
	/// only to the left button.
	/// </summary>
	public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
}
public class Toggle : Selectable, IPointerClickHandler {
	public class ToggleEvent : UnityEvent<bool> {}
	bool m_IsOn;
	public ToggleEvent onValueChanged { get; } = new ToggleEvent();
	public bool isOn { get { return m_IsOn; } set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
	public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
}
public class Slider : Selectable {
	float m_Value, m_MinValue, m_MaxValue = 1f;
	public bool wholeNumbers { get; set; }
	public float minValue { get { return m_MinValue; } set { m_MinValue = value; this.value = m_Value; } }
	public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
	/// <summary>
	/// Setting the value raises no event here, unlike Unity's Slider, which invokes onValueChanged
	/// when the value changes.
	/// </summary>
	public float value { get { return m_Value; } set { float v = Mathf.Clamp(value, m_MinValue, m_MaxValue); m_Value = wholeNumbers ? Mathf.Round(v) : v; } }
}
public class InputField : Selectable {
	public class OnChangeEvent : UnityEvent<string> {}
	string m_Text = "";
	public string text { get { return m_Text; } set { string v = value ?? ""; if (m_Text == v) return; m_Text = v; onValueChanged.Invoke(v); } }
	public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
	// Nothing takes the keyboard focus.
	public bool isFocused { get { return false; } }
}
}
