using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Pointer helpers: whether the pointer is over the UI (or a player menu), double clicks, and
/// whether several fingers have touched the screen since it was last free of touches.
/// </summary>
public class InputUtils : Singleton<InputUtils>
{
	public const float DOUBLE_CLICK_TIME = 0.3f;

	private static float _lastClickTime = float.MinValue;
	private static float _lastCheckTime = float.MinValue;
	private static bool _lastCheckResult;

	/// <summary>True from the moment a second finger touches until no finger touches the screen.</summary>
	public bool MultipleFingersOnScreen { get; private set; }

	void Update()
	{
		if (Input.touchCount > 1)
			MultipleFingersOnScreen = true;
		else if (Input.touchCount == 0)
			MultipleFingersOnScreen = false;
	}

	/// <summary>Whether the event system's raycasters find anything under the pointer, player menus only if asked.</summary>
	private static bool IsPointerOverObject(bool pCountPlayerMenu)
	{
		if (EventSystem.current == null) return false;
		PointerEventData eventData = new PointerEventData(EventSystem.current);
		eventData.position = Input.mousePosition;
		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(eventData, results);
		int playerMenuLayer = LayerMask.NameToLayer(GlobalGUIValues.LAYER_PLAYERMENU);
		return results.Exists(r => pCountPlayerMenu || r.gameObject == null || r.gameObject.layer != playerMenuLayer);
	}

	public static bool IsPointerOverUIObject()
	{
		return IsPointerOverObject(false);
	}

	public static bool IsPointerOverUIOrPlayerMenuObject()
	{
		return IsPointerOverObject(true);
	}

	/// <summary>
	/// Called on a click: true when it follows the previous click within DOUBLE_CLICK_TIME. Calls in
	/// the same frame get the same answer; a double click does not start another.
	/// </summary>
	public static bool DoubleClick()
	{
		float now = Time.unscaledTime;
		if (now == _lastCheckTime) return _lastCheckResult;
		_lastCheckTime = now;
		_lastCheckResult = now - _lastClickTime <= DOUBLE_CLICK_TIME;
		_lastClickTime = _lastCheckResult ? float.MinValue : now;
		return _lastCheckResult;
	}
}
