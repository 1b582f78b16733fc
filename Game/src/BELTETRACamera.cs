using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The arena camera. MaxLimit shows the view the scene starts with, CameraTarget frames every
/// active target with Padding around them, and FocusTarget zooms to MinSize on TargetToFocus. The
/// view never leaves the starting one, and it eases toward its goal by Smoothing each frame; it
/// moves by differences, so a Shaker on the camera keeps its offset.
/// </summary>
[RequireComponent(typeof(Camera))]
public class BELTETRACamera : Manager<BELTETRACamera>
{
	public List<CameraTarget> CameraTargets = new List<CameraTarget>(8);
	public ZoomMode Mode = ZoomMode.MaxLimit;
	public CameraTarget TargetToFocus;
	[Range(1, 10)]
	public float MinSize = 3f;
	[Range(0, 5)]
	public float Padding = 1.5f;
	[Range(0, 1)]
	public float Smoothing = 0.1f;

	private Camera cam;
	private Vector2 maxCenter;
	private float maxSize;
	private Vector2 center;

	private void Awake()
	{
		cam = GetComponent<Camera>();
		maxCenter = center = transform.position;
		maxSize = cam.orthographicSize;
	}

	private void LateUpdate()
	{
		float aspect = (float)Screen.width / Screen.height;
		Vector2 wantedCenter = maxCenter;
		float wantedSize = maxSize;

		if (Mode == ZoomMode.FocusTarget && TargetToFocus)
		{
			wantedCenter = TargetToFocus.transform.position;
			wantedSize = MinSize;
		}
		else if (Mode == ZoomMode.CameraTarget)
		{
			float minX = float.PositiveInfinity, minY = float.PositiveInfinity;
			float maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
			foreach (var target in CameraTargets)
			{
				if (!target || !target.gameObject.activeInHierarchy) continue;
				var position = target.transform.position;
				minX = Mathf.Min(minX, position.x);
				minY = Mathf.Min(minY, position.y);
				maxX = Mathf.Max(maxX, position.x);
				maxY = Mathf.Max(maxY, position.y);
			}

			if (minX <= maxX)
			{
				wantedCenter = new Vector2(minX + maxX, minY + maxY) / 2;
				wantedSize = Mathf.Max(Mathf.Max((maxY - minY) / 2 + Padding, ((maxX - minX) / 2 + Padding) / aspect), MinSize);
			}
		}

		// Clamped so the whole view stays inside the starting view.
		wantedSize = Mathf.Min(wantedSize, maxSize);
		float roomX = (maxSize - wantedSize) * aspect, roomY = maxSize - wantedSize;
		wantedCenter = new Vector2(
			Mathf.Clamp(wantedCenter.x, maxCenter.x - roomX, maxCenter.x + roomX),
			Mathf.Clamp(wantedCenter.y, maxCenter.y - roomY, maxCenter.y + roomY));

		cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, wantedSize, Smoothing);
		var newCenter = Vector2.Lerp(center, wantedCenter, Smoothing);
		transform.position += (Vector3)(newCenter - center);
		center = newCenter;
	}
}
