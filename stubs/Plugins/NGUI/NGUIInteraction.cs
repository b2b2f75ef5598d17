// Stands in for NGUI 2.x's panels and interaction (UIPanel, UIAnchor, UICamera, UIDraggablePanel, UIScrollBar, SpringPanel, TweenColor, NGUITools).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    // x, y: centre of the clipped area relative to the panel; z, w: its size.
    public Vector4 clipRange;
    public Transform cachedTransform { get { return transform; } }

    // Moves the panel's content by delta while its clipped area stays where it is on screen.
    internal void MoveContent(Vector3 delta)
    {
        transform.localPosition = transform.localPosition + delta;
        clipRange = new Vector4(clipRange.x - delta.x, clipRange.y - delta.y, clipRange.z, clipRange.w);
    }
}

public class UIAnchor : MonoBehaviour
{
}

public class UICamera : MonoBehaviour
{
    // The engine stand-in has no pointer: nothing is ever hovered.
    public static bool IsHighlighted(GameObject go)
    {
        return false;
    }
}

public class UIScrollBar : MonoBehaviour
{
    public delegate void OnDragFinished();
    public OnDragFinished onDragFinished;
}

public class UIDraggablePanel : MonoBehaviour
{
    public delegate void OnDragFinished();
    public OnDragFinished onDragFinished;
    public Vector3 scale = Vector3.one;
    /// <summary>
    /// momentumAmount is never read in this stub, and momentum comes only from what callers put
    /// into currentMomentum. In NGUI it sets how much of a drag carries on as momentum after
    /// release.
    /// </summary>
    public float momentumAmount = 35f;
    public Vector3 currentMomentum = Vector3.zero;
    public UIScrollBar horizontalScrollBar;
    public UIScrollBar verticalScrollBar;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    // Left-over momentum carries the content on and dies away; when it stops, the drag is finished.
    void Update()
    {
        if (currentMomentum == Vector3.zero) return;
        float dt = Time.unscaledDeltaTime;
        Vector3 step = new Vector3(currentMomentum.x * scale.x, currentMomentum.y * scale.y, currentMomentum.z * scale.z) * dt;
        if (panel != null) panel.MoveContent(step); else transform.localPosition = transform.localPosition + step;
        currentMomentum = currentMomentum * (float)System.Math.Exp(-9f * dt);
        if (currentMomentum.magnitude < 0.0001f)
        {
            currentMomentum = Vector3.zero;
            if (onDragFinished != null) onDragFinished();
        }
    }
}

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();
    public OnFinished onFinished;
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    // Springs the panel's local position towards target (the clipped area stays put), then reports onFinished.
    void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after = Vector3.Lerp(before, target, 1f - (float)System.Math.Exp(-strength * Time.unscaledDeltaTime));
        bool done = (target - after).magnitude < 0.01f;
        if (done) after = target;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null) panel.MoveContent(after - before); else transform.localPosition = after;
        if (done)
        {
            enabled = false;
            if (onFinished != null) onFinished();
        }
    }
}

public class TweenColor : MonoBehaviour
{
    public Color from = Color.white;
    public Color to = Color.white;
    public float duration = 1f;
    float elapsed;

    // The colour of the widget, renderer material or light on this object.
    public Color color
    {
        get
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) return w.color;
            Renderer r = GetComponent<Renderer>();
            if (r != null) return r.material.color;
            Light l = GetComponent<Light>();
            return l != null ? l.color : Color.white;
        }
        set
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) { w.color = value; return; }
            Renderer r = GetComponent<Renderer>();
            if (r != null) { r.material.color = value; return; }
            Light l = GetComponent<Light>();
            if (l != null) l.color = value;
        }
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor tc = go.GetComponent<TweenColor>();
        if (tc == null) tc = go.AddComponent<TweenColor>();
        tc.from = tc.color;
        tc.to = color;
        tc.duration = duration;
        tc.elapsed = 0f;
        tc.enabled = true;
        if (duration <= 0f) { tc.color = color; tc.enabled = false; }
        return tc;
    }

    void Update()
    {
        elapsed += Time.unscaledDeltaTime;
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        color = DG.Tweening.Core.TweenMath.Lerp(from, to, t);
        if (t >= 1f) enabled = false;
    }
}

public static class NGUITools
{
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    public static string GetHierarchy(GameObject obj)
    {
        string path = obj.name;
        for (Transform t = obj.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
        return path;
    }
}
