using UnityEngine;

/// <summary>
/// Attaching this script to a Camera automatically makes it use the specified source for its viewport rectangle.
/// This script is intended to work in tandem with another script that modifies the viewport rectangle, such as
/// UIDraggablePanel.
/// </summary>

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	/// <summary>
	/// Camera used as the source of the viewport.
	/// </summary>

	public Camera sourceCamera;

	/// <summary>
	/// Optionally specify a pair of objects instead of a source camera. If set, will calculate the rect using these two points.
	/// </summary>

	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	/// <summary>
	/// Cache the camera component.
	/// </summary>

	void Start()
	{
		mCam = camera;
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	/// <summary>
	/// Update the viewport rectangle every frame. It's easier to do it this way than to try to re-create the
	/// specified rectangle every time it moves.
	/// </summary>

	void LateUpdate()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 worldTL = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 worldBR = sourceCamera.WorldToScreenPoint(bottomRight.position);

			// Screen pixels are divided by screen size to give viewport fractions, and y starts
			// from the bottom-right point because screen y grows upward. For example, TL (100,700)
			// and BR (500,300) on a 1000x1000 screen give the rect (0.1, 0.3, 0.4, 0.4).
			Rect rect = new Rect(
			    worldTL.x / Screen.width,
			    worldBR.y / Screen.height,
			    (worldBR.x - worldTL.x) / Screen.width,
			    (worldTL.y - worldBR.y) / Screen.height);

			// fullSize is the orthographic size for the full screen height, so the size shrinks
			// with the rect's height.
			float size = fullSize * rect.height;

			// Values are assigned only when they change.
			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}
	}
}
