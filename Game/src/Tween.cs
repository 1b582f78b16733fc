using System;
using UnityEngine;

/// <summary>
/// Moves or scales an object over a duration along an easing curve. It runs in real time, so it
/// also moves while the game is paused. A new move (or scale) of an object replaces its running one.
/// </summary>
public class Tween : MonoBehaviour
{
	bool scales;
	Action<Vector3> apply;
	Vector3 from, to;
	float startTime, duration;
	Interpolate.EaseType ease;
	Action onComplete;

	public static void MoveTo(GameObject obj, Vector3 position, float duration, Interpolate.EaseType ease, Action onComplete = null, bool worldSpace = false)
	{
		var t = obj.transform;
		if (worldSpace) Run(obj, false, t.position, position, v => t.position = v, duration, ease, onComplete);
		else Run(obj, false, t.localPosition, position, v => t.localPosition = v, duration, ease, onComplete);
	}

	public static void MoveBy(GameObject obj, Vector3 offset, float duration, Interpolate.EaseType ease, Action onComplete = null, bool worldSpace = false)
	{
		var t = obj.transform;
		MoveTo(obj, (worldSpace ? t.position : t.localPosition) + offset, duration, ease, onComplete, worldSpace);
	}

	public static void ScaleTo(GameObject obj, Vector3 scale, float duration, Interpolate.EaseType ease, Action onComplete = null)
	{
		var t = obj.transform;
		Run(obj, true, t.localScale, scale, v => t.localScale = v, duration, ease, onComplete);
	}

	static void Run(GameObject obj, bool scales, Vector3 from, Vector3 to, Action<Vector3> apply, float duration, Interpolate.EaseType ease, Action onComplete)
	{
		Tween tween = null;
		foreach (var running in obj.GetComponents<Tween>())
			if (running.scales == scales) tween = running;
		if (!tween) tween = obj.AddComponent<Tween>();
		tween.scales = scales;
		tween.apply = apply;
		tween.from = from;
		tween.to = to;
		tween.startTime = Time.realtimeSinceStartup;
		tween.duration = duration;
		tween.ease = ease;
		tween.onComplete = onComplete;
		tween.enabled = true;
	}

	void Update()
	{
		float t = duration > 0 ? Mathf.Clamp01((Time.realtimeSinceStartup - startTime) / duration) : 1;
		apply(from + (to - from) * Interpolate.Ease(ease, t));
		if (t < 1) return;
		enabled = false;
		onComplete?.Invoke();
	}
}

public static class Interpolate
{
	public enum EaseType
	{
		EaseInCubic,
		EaseOutExpo
	}

	/// <summary>
	/// Eased progress for t from 0 to 1.
	/// </summary>
	public static float Ease(EaseType ease, float t)
	{
		switch (ease)
		{
			case EaseType.EaseInCubic: return t * t * t;
			default: return t >= 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
		}
	}
}
