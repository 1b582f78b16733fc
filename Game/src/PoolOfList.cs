using System.Collections.Generic;

/// <summary>
/// Reuses lists instead of allocating new ones: Obtain gives an empty list, Release takes it back.
/// </summary>
public class PoolOfList<T>
{
	readonly Stack<List<T>> free;

	public PoolOfList(int capacity)
	{
		free = new Stack<List<T>>(capacity);
	}

	public List<T> Obtain()
	{
		return free.Count > 0 ? free.Pop() : new List<T>();
	}

	public void Release(List<T> list)
	{
		list.Clear();
		free.Push(list);
	}
}
