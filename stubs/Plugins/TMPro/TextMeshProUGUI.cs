// Stands in for TextMesh Pro's TextMeshProUGUI: a UI text component holding its text and colour (colour and CrossFadeAlpha come from Graphic).
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
    }
}
