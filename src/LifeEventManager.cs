using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The monster's delayed life events (a loot drop, the streak dialog). Each runs a number of game
/// seconds after it is queued, but not while life events are suspended (a flight over the map, a
/// mini-game): then it waits for ResumeLifeEvents.
/// </summary>
public static class LifeEventManager
{
	private static bool suspended;
	private static readonly HashSet<string> pending = new HashSet<string>();

	/// <summary>
	/// The delay is in seconds. An event whose id is already waiting is not queued again.
	/// </summary>
	public static void QueueLifeEvent(Action action, float delay, string eventId)
	{
		if (pending.Add(eventId))
		{
			GlobalDispatcher.SharedMonoBehavior.StartCoroutine(RunLifeEvent(action, delay, eventId));
		}
	}

	public static void SuspendLifeEvents()
	{
		suspended = true;
	}

	public static void ResumeLifeEvents()
	{
		suspended = false;
	}

	private static IEnumerator RunLifeEvent(Action action, float delay, string eventId)
	{
		yield return new WaitForSeconds(delay);
		while (suspended)
		{
			yield return null;
		}
		pending.Remove(eventId);
		action();
	}
}
