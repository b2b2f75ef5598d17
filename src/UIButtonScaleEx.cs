using UnityEngine;

/// <summary>The project's copy of NGUI's button-scale effect, as its UIButtonColorEx/UIButtonEx siblings; no code calls into it.</summary>
public class UIButtonScaleEx : MonoBehaviour
{
}
