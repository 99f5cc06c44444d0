// Part of the stand-in for the NGUI widget library: scroll views, springs, centring and grids, moving transforms only.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	// The game's own switch on its copy of NGUI; kept as a value.
	public bool clippingByBoxCollider;
	public Vector3 currentMomentum;
	UIPanel mPanel;
	bool mHasStart;
	Vector3 mStart;

	public bool isDragging { get { return false; } }

	public UIPanel panel {
		get {
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	// Content bounds are never computed (nothing is drawn), so there is nothing to update or hold off.
	public void UpdateAndSetDisableCalculateBounds(bool disable) { }

	// Back to where the view was before its first move.
	public void ResetPosition()
	{
		if (mHasStart) MoveRelative(mStart - transform.localPosition);
	}

	public void MoveRelative(Vector3 relative)
	{
		Move(transform, relative);
	}

	// A scroll by delta panel heights; a positive delta moves the content down.
	public void Scroll(float delta)
	{
		MoveRelative(new Vector3(0f, -delta * (panel != null ? panel.height : 0f), 0f));
	}

	// Moves a panel's transform and its clip region the opposite way, so the clipped view follows, and tells onClipMove.
	internal static void Move(Transform t, Vector3 relative)
	{
		UIScrollView sv = t.GetComponent<UIScrollView>();
		if (sv != null && !sv.mHasStart) {
			sv.mHasStart = true;
			sv.mStart = t.localPosition;
		}
		t.localPosition += relative;
		UIPanel p = t.GetComponent<UIPanel>();
		if (p == null) return;
		p.clipOffset -= new Vector2(relative.x, relative.y);
		if (p.onClipMove != null) p.onClipMove(p);
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

// Pulls a panel to a target local position on the engine's clock, faster with a higher strength.
public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	protected void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.unscaledDeltaTime));
		if ((after - target).sqrMagnitude < 0.01f) {
			after = target;
			enabled = false;
		}
		UIScrollView.Move(transform, after - before);
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}

// Springs the enclosing panel so that a chosen child sits in the middle of its clip region.
public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	GameObject mCentered;

	public GameObject centeredObject { get { return mCentered; } }

	public void CenterOn(Transform target)
	{
		UIPanel panel = null;
		for (Transform t = transform; t != null && panel == null; t = t.parent) panel = t.GetComponent<UIPanel>();
		if (target == null || panel == null) return;
		mCentered = target.gameObject;
		Vector3 pos = Vector3.zero;
		for (Transform t = target; t != null && t != panel.transform; t = t.parent) pos += t.localPosition;
		Vector3 offset = new Vector3(pos.x - panel.clipOffset.x - panel.baseClipRegion.x, pos.y - panel.clipOffset.y - panel.baseClipRegion.y, 0f);
		SpringPanel.Begin(panel.gameObject, panel.transform.localPosition - offset, springStrength);
	}
}

// Lays the children out in cells, row by row (or column by column), maxPerLine to a line (0: one line).
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;
	public bool hideInactive = true;

	public void Reposition()
	{
		int i = 0;
		for (int c = 0; c < transform.childCount; c++) {
			Transform t = transform.GetChild(c);
			if (hideInactive && !t.gameObject.activeSelf) continue;
			int line = maxPerLine > 0 ? i / maxPerLine : 0;
			int pos = maxPerLine > 0 ? i % maxPerLine : i;
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * pos, -cellHeight * line, z)
				: new Vector3(cellWidth * line, -cellHeight * pos, z);
			i++;
		}
	}
}
