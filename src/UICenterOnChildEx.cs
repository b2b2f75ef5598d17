/*
 * Keeps a dragged NGUI list snapped to an entry. After a drag ends, Recenter finds the child of
 * this object nearest the centre of the clipped panel, allowing for remaining momentum, and
 * springs the panel so that child sits at the centre. CenterOnNextChild and CenterOnPreviousChild
 * pick a neighbour of the nearest child. CenterOnChild springs to a given object and flags a
 * manual centring that blocks drag-end recentring until its spring finishes. All of these use the
 * UIDraggablePanel that Recenter finds and caches, so Recenter (run from OnEnable) must have
 * succeeded first.
 */
using UnityEngine;

/// <summary>
/// Attaching this script to an object will center it on the child closest to the panel's center point whenever the panel stops moving.
/// This is an EX version
/// </summary>

[AddComponentMenu("NGUI/Interaction/Center On Child Ex")]
public class UICenterOnChildEx : MonoBehaviour
{
	/// <summary>
	/// How strong is the spring?
	/// </summary>

	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;
	UIDraggablePanel mDrag;
	GameObject mCenteredObject;

	public int curChildIndex = 0;

	GameObject _objToLeft = null;
	GameObject _objToRight = null;

	bool _isManualCentering = false;

	/// <summary>
	/// Currently centered game object.
	/// </summary>

	public GameObject centeredObject { get { return mCenteredObject; } }

    /// <summary>
    /// True from CenterOnChild until its spring reports completion.
    /// </summary>
    public bool IsCentering
	{
		get { return _isManualCentering; }
	}

	/// <summary>
	/// Recenter when enabled.
	/// </summary>

	void OnEnable () { Recenter(); }

	/// <summary>
	/// Recenter the draggable list on the center-most child.
	/// </summary>

	void OnDragFinished ()
	{
		// Skipped during a manual centring, so a drag end does not pull the list back to the
		// nearest child.
		// A manual centring also ends once its spring has been stopped or given another callback.
		if (_isManualCentering)
		{
			SpringPanel sp = mDrag.GetComponent<SpringPanel>();
			if (sp == null || !sp.enabled || sp.onFinished != new SpringPanel.OnFinished(OnFinished))
				_isManualCentering = false;
		}
		if (enabled && !_isManualCentering)
			Recenter();
	}

	/// <summary>
	/// Recenter the draggable list on the center-most child.
	/// </summary>

	public void Recenter ()
	{
		// The panel is looked up once in the parents and cached; without it the component disables
		// itself. The panel's drag-finished callback and both scroll bars' callbacks are replaced
		// with this component's handler.
		if (mDrag == null)
		{
			mDrag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);

			if (mDrag == null)
			{
				Debug.LogWarning(GetType() + " requires " + typeof(UIDraggablePanel) + " on a parent object in order to work", this);
				enabled = false;
				return;
			}
			else
			{
				// Automatically add the callback
				mDrag.onDragFinished = OnDragFinished;

				if (mDrag.horizontalScrollBar != null)
					mDrag.horizontalScrollBar.onDragFinished = OnDragFinished;

				if (mDrag.verticalScrollBar != null)
					mDrag.verticalScrollBar.onDragFinished = OnDragFinished;
			}
		}

		if (mDrag.panel == null) return;

		// Calculate the panel's center in world coordinates
		Vector4 clip = mDrag.panel.clipRange;
		// The clipRange x and y give the clip centre relative to the panel. Adding them to the
		// panel's local position and converting through its parent gives the visible centre in
		// world space.
		Transform panelTrans = mDrag.panel.cachedTransform;
		Vector3 center = panelTrans.localPosition;
		center.x += clip.x;
		center.y += clip.y;
		center = panelTrans.parent.TransformPoint(center);

		// Offset this value by the momentum
		Vector3 offset = center - mDrag.currentMomentum * (mDrag.momentumAmount * 0.1f);
		// The centre is moved back along the current momentum to estimate where the motion would
		// have come to rest. The momentum is then cleared so the panel stops drifting on its own
		// before the spring takes over.
		mDrag.currentMomentum = Vector3.zero;

		// Fast-forward to the dragging conclusion, center on the center-most child
        float min = float.MaxValue;
        Transform closest = null;
        Transform myTrans = transform;

        for (int i = 0, imax = myTrans.childCount; i < imax; ++i)
        {
            Transform t = myTrans.GetChild(i);
            // Squared distance is enough for comparing. Because the test is strictly less, the
            // first of two equally near children wins.
            float sqrDist = Vector3.SqrMagnitude(t.position - offset);

            if (sqrDist < min)
            {
                min = sqrDist;
                closest = t;
            }
        }

        // If a child was found, center the panel on it
        if( closest != null )
        {
            mCenteredObject = closest.gameObject;

            // Both points are converted into panel space, and the panel moves by their difference.
            // Example: a child at x 300 and a centre at x 100 give co.x 200, so the target x is
            // the panel's local x minus 200, which brings the child onto the centre. Axes the
            // panel cannot drag on (scale 0) are left unchanged.
            Vector3 pos = panelTrans.InverseTransformPoint(closest.position);
            Vector3 pc = panelTrans.InverseTransformPoint(center);
            Vector3 co = pos - pc;

            // Are we allowed to move horizontally?
            if (mDrag.scale.x == 0f) co.x = 0f;

            // Are we allowed to move vertically?
            if (mDrag.scale.y == 0f) co.y = 0f;

            // Are we allowed to move in depth?
            if (mDrag.scale.z == 0f) co.z = 0f;

            // This spring calls the public onFinished directly and takes over any manual
            // centring, so the manual centring flag is cleared.
            _isManualCentering = false;
            SpringPanel.Begin(mDrag.gameObject, panelTrans.localPosition - co, springStrength).onFinished = onFinished;
        }
        else
        {
            mCenteredObject = null;
        }
	}
	
	/// <summary>
	/// Needs mDrag, which Recenter sets. Each time a nearer child is found, its following sibling
	/// becomes the target. When the nearest child is the last one, the target stays as set for an
	/// earlier, farther candidate. If no target was set it stays null, and CenterOnChild then does
	/// nothing.
	/// </summary>
	public void CenterOnNextChild ()
	{
		// Calculate the panel's center in world coordinates
		
		GameObject objToCenterOn = null;
		
		Vector4 clip = mDrag.panel.clipRange;
		Transform panelTrans = mDrag.panel.cachedTransform;
		Vector3 center = panelTrans.localPosition;
		center.x += clip.x;
		center.y += clip.y;
		center = panelTrans.parent.TransformPoint(center);
		
		// Offset this value by the momentum
		Vector3 offset = center - mDrag.currentMomentum * (mDrag.momentumAmount * 0.1f);
		mDrag.currentMomentum = Vector3.zero;

		// Fast-forward to the dragging conclusion, center on the center-most child
		float min = float.MaxValue;
		Transform closest = null;
		Transform myTrans = transform;

		for (int i = 0, imax = myTrans.childCount; i < imax; ++i)
		{
			Transform t = myTrans.GetChild(i);
			float sqrDist = Vector3.SqrMagnitude(t.position - offset);

			if (sqrDist < min)
			{
				min = sqrDist;
				closest = t;

				if( (i + 1) < imax )
				{
					objToCenterOn = myTrans.GetChild( i + 1 ).gameObject;
				}
			}
		}

		CenterOnChild( objToCenterOn );
	}
	
	/// <summary>
	/// Mirror of CenterOnNextChild: the sibling before each nearer child becomes the target. The
	/// first child is always the first candidate, so when it is the nearest the target stays null
	/// and the panel does not move.
	/// </summary>
	public void CenterOnPreviousChild ()
	{
		GameObject objToCenterOn = null;
		
		// Calculate the panel's center in world coordinates
		Vector4 clip = mDrag.panel.clipRange;
		Transform panelTrans = mDrag.panel.cachedTransform;
		Vector3 center = panelTrans.localPosition;
		center.x += clip.x;
		center.y += clip.y;
		center = panelTrans.parent.TransformPoint(center);
		
		// Offset this value by the momentum
		Vector3 offset = center - mDrag.currentMomentum * (mDrag.momentumAmount * 0.1f);
		mDrag.currentMomentum = Vector3.zero;
		
		// Fast-forward to the dragging conclusion, center on the center-most child
		float min = float.MaxValue;
		Transform closest = null;
		Transform myTrans = transform;
		
		for (int i = 0, imax = myTrans.childCount; i < imax; ++i)
		{
			Transform t = myTrans.GetChild(i);
			float sqrDist = Vector3.SqrMagnitude(t.position - offset);
			
			if (sqrDist < min)
			{
				min = sqrDist;
				closest = t;
				
				if( (i - 1) > -1 )
				{
					objToCenterOn = myTrans.GetChild( i - 1 ).gameObject;
				}
			}
		}
		
		CenterOnChild( objToCenterOn );
	}

	/// <summary>
	/// Ignores null. Uses the same panel-space difference as Recenter to bring pObject to the clip
	/// centre. Momentum is cleared first so it cannot carry the panel past the target.
	/// </summary>
	public void CenterOnChild( GameObject pObject )
	{
		if( pObject == null )
			return;

		// Calculate the panel's center in world coordinates
		Vector4 clip = mDrag.panel.clipRange;
		Transform panelTrans = mDrag.panel.cachedTransform;
		Vector3 center = panelTrans.localPosition;
		center.x += clip.x;
		center.y += clip.y;
		center = panelTrans.parent.TransformPoint(center);
		
		// Offset this value by the momentum
		Vector3 offset = center - mDrag.currentMomentum * (mDrag.momentumAmount * 0.1f);
		mDrag.currentMomentum = Vector3.zero;

        mCenteredObject = pObject;

        Vector3 pos = panelTrans.InverseTransformPoint( pObject.transform.position);
        Vector3 pc = panelTrans.InverseTransformPoint( center);
        Vector3 co = pos - pc;

        // Are we allowed to move horizontally?
        if (mDrag.scale.x == 0f)
            co.x = 0f;

        // Are we allowed to move vertically?
        if (mDrag.scale.y == 0f)
            co.y = 0f;

        // Are we allowed to move in depth?
        if (mDrag.scale.z == 0f)
            co.z = 0f;

        // Set before the spring starts and cleared in OnFinished, which runs in place of
        // onFinished for this spring.
        _isManualCentering = true;
        SpringPanel.Begin(mDrag.gameObject, 
            panelTrans.localPosition - co, 
            springStrength).onFinished = OnFinished;
	}

	/// <summary>
	/// Forwards to the public onFinished, then ends the manual centring so drag ends recentre the
	/// list again.
	/// </summary>
	void OnFinished ()
	{
		if( onFinished != null )
		{
			onFinished();
		}
		
		_isManualCentering = false;
	}
}
