using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A bag of items handed out in random order, each once: GetOne takes a random item out, and
/// gives the default value once the bag is empty.
/// </summary>
public class Randomizer<T> : IEnumerable<T>
{
	private readonly List<T> m_Items = new List<T>();

	public void Add(T item)
	{
		m_Items.Add(item);
	}

	public T GetOne()
	{
		if (m_Items.Count == 0)
		{
			return default(T);
		}
		int index = UnityEngine.Random.Range(0, m_Items.Count);
		T item = m_Items[index];
		m_Items.RemoveAt(index);
		return item;
	}

	public IEnumerator<T> GetEnumerator()
	{
		return m_Items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
