// Stand-in for the Advanced C# Messenger (Messenger, Callback): a table of listeners by event
// name. Broadcast calls every listener of the event; with requireListener it fails when there is
// none. Cleanup empties the table (MessengerHelper calls it on every level load).
using System;
using System.Collections.Generic;

public delegate void Callback();

public delegate void Callback<T>(T arg1);

public static class Messenger
{
	private static readonly Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

	public static void AddListener(string eventType, Callback handler)
	{
		Add(eventType, handler);
	}

	public static void AddListener<T>(string eventType, Callback<T> handler)
	{
		Add(eventType, handler);
	}

	public static void RemoveListener(string eventType, Callback handler)
	{
		Remove(eventType, handler);
	}

	public static void RemoveListener<T>(string eventType, Callback<T> handler)
	{
		Remove(eventType, handler);
	}

	public static void Broadcast(string eventType)
	{
		Broadcast(eventType, false);
	}

	public static void Broadcast(string eventType, bool requireListener)
	{
		Delegate d = Get(eventType, requireListener);
		if (d == null)
		{
			return;
		}
		Callback callback = d as Callback;
		if (callback == null)
		{
			throw new InvalidOperationException("Messenger: listeners of \"" + eventType + "\" take " + d.GetType().Name + ", broadcast has no argument");
		}
		callback();
	}

	public static void Broadcast<T>(string eventType, T arg1)
	{
		Delegate d = Get(eventType, false);
		if (d == null)
		{
			return;
		}
		Callback<T> callback = d as Callback<T>;
		if (callback == null)
		{
			throw new InvalidOperationException("Messenger: listeners of \"" + eventType + "\" take " + d.GetType().Name + ", broadcast has " + typeof(T).Name);
		}
		callback(arg1);
	}

	public static void Cleanup()
	{
		lock (eventTable)
		{
			// This clears every event; the Advanced C# Messenger keeps events marked as permanent.
			eventTable.Clear();
		}
	}

	private static void Add(string eventType, Delegate handler)
	{
		lock (eventTable)
		{
			Delegate d;
			eventTable.TryGetValue(eventType, out d);
			if (d != null && d.GetType() != handler.GetType())
			{
				throw new InvalidOperationException("Messenger: listeners of \"" + eventType + "\" take " + d.GetType().Name + ", not " + handler.GetType().Name);
			}
			eventTable[eventType] = Delegate.Combine(d, handler);
		}
	}

	private static void Remove(string eventType, Delegate handler)
	{
		lock (eventTable)
		{
			Delegate d;
			if (!eventTable.TryGetValue(eventType, out d))
			{
				// An unknown event is ignored here; the Advanced C# Messenger throws.
				return;
			}
			d = Delegate.Remove(d, handler);
			if (d == null)
			{
				eventTable.Remove(eventType);
			}
			else
			{
				eventTable[eventType] = d;
			}
		}
	}

	private static Delegate Get(string eventType, bool requireListener)
	{
		Delegate d;
		lock (eventTable)
		{
			eventTable.TryGetValue(eventType, out d);
		}
		if (d == null && requireListener)
		{
			throw new InvalidOperationException("Messenger: \"" + eventType + "\" was broadcast with no listener");
		}
		return d;
	}
}
