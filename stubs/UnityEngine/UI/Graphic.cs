// Stands in for the Unity engine's UI: graphics (Graphic, MaskableGraphic, Image, Text) holding their state. Nothing is drawn.
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
public abstract class Graphic : UIBehaviour {
	Color m_CanvasColor = Color.white;
	public virtual Color color { get; set; } = Color.white;
	// The tint that a CanvasRenderer would fade to; it is set at once.
	public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { m_CanvasColor = targetColor; }
	public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { m_CanvasColor.a = alpha; }
}
public abstract class MaskableGraphic : Graphic {}
public class Image : MaskableGraphic {
	public enum Type { Simple, Sliced, Tiled, Filled }
	float m_FillAmount = 1f;
	public Sprite sprite { get; set; }
	public Type type { get; set; }
	public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
}
public class Text : MaskableGraphic {
	public virtual string text { get; set; } = "";
}
}
