// Stand-in for NGUI (a Unity UI plug-in): BetterList<T>, its list type.
// Written from the game's calls; not NGUI's code. Pop and Shift on an empty list give the default value.
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	readonly List<T> mList = new List<T>();

	public int size { get { return mList.Count; } }

	public T this[int i]
	{
		get { return mList[i]; }
		set { mList[i] = value; }
	}

	public void Add(T item) { mList.Add(item); }
	public bool Contains(T item) { return mList.Contains(item); }
	public void RemoveAt(int index) { mList.RemoveAt(index); }
	public void Clear() { mList.Clear(); }

	// Takes the last item off.
	public T Pop()
	{
		if (mList.Count == 0) return default(T);
		T item = mList[mList.Count - 1];
		mList.RemoveAt(mList.Count - 1);
		return item;
	}

	// Takes the first item off.
	public T Shift()
	{
		if (mList.Count == 0) return default(T);
		T item = mList[0];
		mList.RemoveAt(0);
		return item;
	}

	// Walks by index, so the list may change while it is walked.
	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < mList.Count; i++) yield return mList[i];
	}

	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
