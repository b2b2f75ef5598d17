// Stands in for NGUI 2.x's widgets (UIWidget, UILabel, UISprite, UITexture) and assets (UIAtlas, UIFont): components holding their state.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int depth;
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
    public UIFont font;
}

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;

    // Scales the widget to the pixel size of its sprite in the atlas.
    public void MakePixelPerfect()
    {
        UIAtlas.Sprite s = atlas != null ? atlas.GetSprite(spriteName) : null;
        if (s == null) return;
        transform.localScale = new Vector3(Mathf.RoundToInt(s.outer.width), Mathf.RoundToInt(s.outer.height), 1f);
    }
}

public class UITexture : UIWidget
{
}

public class UIFont : MonoBehaviour
{
}

public class UIAtlas : MonoBehaviour
{
    public class Sprite
    {
        public string name;
        public Rect outer;
        public Rect inner;
    }

    public List<Sprite> spriteList = new List<Sprite>();

    public Sprite GetSprite(string name)
    {
        return spriteList.Find(s => s.name == name);
    }
}
