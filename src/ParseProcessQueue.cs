using System;
using System.Collections.Generic;

/// <summary>
/// Parse tasks finish on worker threads, where Unity objects must not be touched. Their
/// continuations queue work here, and the queue runs it on the main thread at the next Update.
/// </summary>
public static class ParseProcessQueue
{
	private static readonly Queue<Action> queue = new Queue<Action>();
	private static object current;

	/// <summary>
	/// Non-null once Initialize has hooked the queue into the shared Update.
	/// </summary>
	public static object Current
	{
		get { return current; }
	}

	public static void Initialize()
	{
		if (current != null)
		{
			return;
		}
		current = queue;
		GlobalDispatcher.SharedMonoBehavior.Update += ProcessQueue;
	}

	/// <summary>
	/// Safe to call from any thread. Work queued before Initialize waits for it.
	/// </summary>
	public static void QueueOnMainThread(Action action)
	{
		lock (queue)
		{
			queue.Enqueue(action);
		}
	}

	private static void ProcessQueue()
	{
		Action[] actions;
		lock (queue)
		{
			actions = queue.ToArray();
			queue.Clear();
		}
		// Work queued while these run waits for the next Update.
		foreach (Action action in actions)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}
	}
}
