using System.Collections.Generic;

/// <summary>
/// A stack that keeps only its last maxSize pushes: a push beyond that drops the oldest entry.
/// First is the top (the last pushed); from it, Previous walks to older entries.
/// </summary>
public class LimitedSizeStack<T>
{
	private readonly int maxSize;
	private LinkedList<T> list = new LinkedList<T>();

	public LimitedSizeStack(int maxSize)
	{
		this.maxSize = maxSize;
	}

	public int Count
	{
		get { return list.Count; }
	}

	/// <summary>
	/// The top entry, or null when the stack is empty.
	/// </summary>
	public LinkedListNode<T> First
	{
		get { return list.Last; }
	}

	public void Push(T item)
	{
		list.AddLast(item);
		if (list.Count > maxSize)
		{
			list.RemoveFirst();
		}
	}

	/// <summary>
	/// Removes the top entry.
	/// </summary>
	public void RemoveFirst()
	{
		list.RemoveLast();
	}
}
