using System.Collections.Generic;

/// <summary>
/// A map kept as two parallel lists, so entries can also be walked and removed by index in the
/// order they were added.
/// </summary>
public class ListDict<TKey, TValue>
{
	public readonly List<TKey> Keys;
	public readonly List<TValue> Values;

	public ListDict(int capacity = 0)
	{
		Keys = new List<TKey>(capacity);
		Values = new List<TValue>(capacity);
	}

	public int Count => Keys.Count;

	/// <summary>
	/// Setting a missing key adds it at the end.
	/// </summary>
	public TValue this[TKey key]
	{
		get => Values[Keys.IndexOf(key)];
		set
		{
			int i = Keys.IndexOf(key);
			if (i < 0) Add(key, value);
			else Values[i] = value;
		}
	}

	public bool ContainsKey(TKey key) => Keys.Contains(key);

	public TValue GetOrDefault(TKey key)
	{
		int i = Keys.IndexOf(key);
		return i < 0 ? default : Values[i];
	}

	/// <summary>
	/// Puts the entry last, replacing an entry with the same key.
	/// </summary>
	public void Add(TKey key, TValue value)
	{
		Remove(key);
		Keys.Add(key);
		Values.Add(value);
	}

	public bool Remove(TKey key)
	{
		int i = Keys.IndexOf(key);
		if (i >= 0) RemoveAt(i);
		return i >= 0;
	}

	public void RemoveAt(int index)
	{
		Keys.RemoveAt(index);
		Values.RemoveAt(index);
	}

	public void Clear()
	{
		Keys.Clear();
		Values.Clear();
	}
}

/// <summary>
/// A ListDict with two values per key.
/// </summary>
public class ListDict2<TKey, TValue1, TValue2>
{
	public readonly List<TKey> Keys;
	public readonly List<TValue1> Values1;
	public readonly List<TValue2> Values2;

	public ListDict2(int capacity = 0)
	{
		Keys = new List<TKey>(capacity);
		Values1 = new List<TValue1>(capacity);
		Values2 = new List<TValue2>(capacity);
	}

	public int Count => Keys.Count;

	/// <summary>
	/// Sets the first value; a missing key is added at the end with a default second value.
	/// </summary>
	public TValue1 this[TKey key]
	{
		set
		{
			int i = Keys.IndexOf(key);
			if (i < 0) Add(key, value, default);
			else Values1[i] = value;
		}
	}

	public TValue1 GetValue1OrDefault(TKey key)
	{
		int i = Keys.IndexOf(key);
		return i < 0 ? default : Values1[i];
	}

	/// <summary>
	/// Puts the entry last, replacing an entry with the same key.
	/// </summary>
	public void Add(TKey key, TValue1 value1, TValue2 value2)
	{
		Remove(key);
		Keys.Add(key);
		Values1.Add(value1);
		Values2.Add(value2);
	}

	public bool Remove(TKey key)
	{
		int i = Keys.IndexOf(key);
		if (i >= 0) RemoveAt(i);
		return i >= 0;
	}

	public void RemoveAt(int index)
	{
		Keys.RemoveAt(index);
		Values1.RemoveAt(index);
		Values2.RemoveAt(index);
	}

	public void Clear()
	{
		Keys.Clear();
		Values1.Clear();
		Values2.Clear();
	}
}
