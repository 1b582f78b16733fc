using UnityEngine;

// Scene-building helpers: objects, blank art named after what the code asks for, and animation clips as data.
public static class Make
{
	public static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	public static T Child<T>(GameObject parent, string name = null) where T : Component => Obj(name ?? typeof(T).Name, parent).AddComponent<T>();

	public static Sprite Art(string name) => new Sprite { name = name };

	public static SpriteRenderer Sprite(GameObject go, string art = null)
	{
		var renderer = go.AddComponent<SpriteRenderer>();
		renderer.sprite = Art(art ?? go.name);
		return renderer;
	}

	public static TextMesh Text(GameObject go, string text)
	{
		var mesh = go.AddComponent<TextMesh>();
		mesh.text = text;
		return mesh;
	}

	// A clip holding its length and its events; the first clip given to Animate is the default state.
	public static AnimationClip Clip(string name, float length, params AnimationEvent[] events)
		=> new AnimationClip { name = name, length = length, events = events };

	public static AnimationEvent Event(float time, string function, string arg = null)
		=> new AnimationEvent { time = time, functionName = function, stringParameter = arg };

	public static Animator Animate(GameObject go, params AnimationClip[] clips)
	{
		var animator = go.AddComponent<Animator>();
		animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
		return animator;
	}
}
