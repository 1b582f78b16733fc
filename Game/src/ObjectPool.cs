using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Inactive copies of one prefab, kept under the pool's object and handed out again instead of
/// instantiating and destroying. Pooled objects get the OnObtain and OnRelease messages.
/// </summary>
public class ObjectPool : MonoBehaviour
{
	static readonly Dictionary<GameObject, ObjectPool> pools = new Dictionary<GameObject, ObjectPool>();

	public GameObject Prefab;
	/// <summary>
	/// Obtained objects stay children of the pool; otherwise they move to the scene root.
	/// </summary>
	public bool KeepAsChildren;
	/// <summary>
	/// Every object the pool made, obtained or not.
	/// </summary>
	public List<GameObject> AllObjects;
	readonly List<GameObject> free = new List<GameObject>();

	public event Action<GameObject> OnObtain = obj => { };

	/// <summary>
	/// The pool of the prefab, made with initialSize objects on first use or after the old pool was
	/// destroyed.
	/// </summary>
	public static ObjectPool Get(GameObject prefab, int initialSize, bool keepAsChildren)
	{
		if (pools.TryGetValue(prefab, out var pool) && pool) return pool;
		pool = new GameObject(prefab.name + " Pool").AddComponent<ObjectPool>();
		pool.Prefab = prefab;
		pool.KeepAsChildren = keepAsChildren;
		pool.AllObjects = new List<GameObject>(initialSize);
		for (int i = 0; i < initialSize; i++) pool.free.Add(pool.Create());
		pools[prefab] = pool;
		return pool;
	}

	/// <summary>
	/// The pool that made the object, or null.
	/// </summary>
	public static ObjectPool Of(GameObject obj)
	{
		foreach (var pool in pools.Values)
			if (pool && pool.AllObjects.Contains(obj)) return pool;
		return null;
	}

	GameObject Create()
	{
		var obj = Instantiate(Prefab, transform);
		obj.SetActive(false);
		AllObjects.Add(obj);
		return obj;
	}

	/// <summary>
	/// A free object, or a new one when all are in use, active and placed at position if given.
	/// </summary>
	public GameObject Obtain(Vector3? position = null)
	{
		GameObject obj = null;
		// Objects destroyed while free (they compare equal to null) are skipped.
		while (!obj && free.Count > 0)
		{
			obj = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
		}
		if (!obj) obj = Create();
		if (!KeepAsChildren) obj.transform.parent = null;
		if (position != null) obj.transform.position = position.Value;
		obj.SetActive(true);
		obj.SendMessage("OnObtain", SendMessageOptions.DontRequireReceiver);
		OnObtain(obj);
		return obj;
	}

	public T Obtain<T>(Vector3? position = null) where T : Component
	{
		return Obtain(position).GetComponent<T>();
	}

	public void Release(GameObject obj)
	{
		if (free.Contains(obj)) return;
		obj.SendMessage("OnRelease", SendMessageOptions.DontRequireReceiver);
		obj.SetActive(false);
		obj.transform.parent = transform;
		free.Add(obj);
	}
}

public static class ObjectPoolExtensions
{
	public static ObjectPool GetObjectPool(this GameObject prefab, int initialSize = 0, bool keepAsChildren = false)
	{
		return ObjectPool.Get(prefab, initialSize, keepAsChildren);
	}

	/// <summary>
	/// Gives a pooled object back to its pool; an object no pool made is destroyed.
	/// </summary>
	public static void Release(this GameObject obj)
	{
		var pool = ObjectPool.Of(obj);
		if (pool) pool.Release(obj);
		else UnityEngine.Object.Destroy(obj);
	}
}
