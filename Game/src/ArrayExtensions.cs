using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collection helpers, usable as extensions or called as ArrayExtensions.X(...). They take arrays
/// and lists, so they are picked over System.Linq's where both are in scope.
/// </summary>
public static class ArrayExtensions
{
	public static void ForEach<T>(this T[] items, Action<T> action)
	{
		foreach (var item in items) action(item);
	}

	public static T Find<T>(this T[] items, Predicate<T> match) => Array.Find(items, match);

	/// <summary>
	/// The first item that matches the value by match(item, value); passing the value in spares a
	/// closure.
	/// </summary>
	public static T Find<T, U>(this IList<T> items, U value, Func<T, U, bool> match)
	{
		foreach (var item in items)
			if (match(item, value)) return item;
		return default;
	}

	public static bool Any<T, U>(this IList<T> items, U value, Func<T, U, bool> match)
	{
		foreach (var item in items)
			if (match(item, value)) return true;
		return false;
	}

	public static bool Contains<T, U>(this IList<T> items, U value, Func<T, U, bool> match) => items.Any(value, match);

	public static bool Contains<T>(this T[] items, T item) => Array.IndexOf(items, item) >= 0;

	public static int IndexOf<T>(this T[] items, T item) => Array.IndexOf(items, item);

	/// <summary>
	/// The mapped items, written into the given array (or a new one) and returned.
	/// </summary>
	public static U[] Map<T, U>(this T[] items, Func<T, U> map, U[] into = null)
	{
		into = into ?? new U[items.Length];
		for (int i = 0; i < items.Length; i++) into[i] = map(items[i]);
		return into;
	}

	public static int Count<T>(this IList<T> items, Func<T, bool> match)
	{
		int count = 0;
		foreach (var item in items)
			if (match(item)) count++;
		return count;
	}

	public static bool Any<T>(this IList<T> items, Func<T, bool> match)
	{
		foreach (var item in items)
			if (match(item)) return true;
		return false;
	}

	public static bool All<T>(this IList<T> items, Func<T, bool> match)
	{
		foreach (var item in items)
			if (!match(item)) return false;
		return true;
	}

	public static float Sum<T>(this IList<T> items, Func<T, float> value)
	{
		float sum = 0;
		foreach (var item in items) sum += value(item);
		return sum;
	}

	/// <summary>
	/// An item picked with UnityEngine.Random.
	/// </summary>
	public static T Random<T>(this IList<T> items) => items[UnityEngine.Random.Range(0, items.Count)];

	/// <summary>
	/// A random item among those that match the value, or default when none does.
	/// </summary>
	public static T RandomWhere<T, U>(this IList<T> items, U value, Func<T, U, bool> match)
	{
		var matching = new List<T>();
		foreach (var item in items)
			if (match(item, value)) matching.Add(item);
		return matching.Count > 0 ? matching.Random() : default;
	}

	/// <summary>
	/// Shuffles the array in place and returns it.
	/// </summary>
	public static T[] Shuffle<T>(this T[] items)
	{
		for (int i = items.Length - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			(items[i], items[j]) = (items[j], items[i]);
		}
		return items;
	}

	/// <summary>
	/// Removes every entry equal to the item.
	/// </summary>
	public static void RemoveAll<T>(this List<T> list, T item)
	{
		list.RemoveAll(entry => Equals(entry, item));
	}

	/// <summary>
	/// Removes destroyed items and those whose object is inactive.
	/// </summary>
	public static void RemoveInactive<T>(this List<T> list) where T : Component
	{
		list.RemoveAll(item => !item || !item.gameObject.activeInHierarchy);
	}

	/// <summary>
	/// Adds the item unless the list already holds it.
	/// </summary>
	public static void AddOnce<T>(this List<T> list, T item)
	{
		if (!list.Contains(item)) list.Add(item);
	}
}
