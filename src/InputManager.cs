using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands each poke (a press of the screen) to the InputRecievers, highest priority first; a
/// receiver that sets hasBeenBlocked keeps the poke from the rest.
/// </summary>
public static class InputManager
{
	/// <summary>
	/// Told where a poke begins.
	/// </summary>
	public static List<InputReciever> pokeStartList = new List<InputReciever>();

	/// <summary>
	/// Told where a held poke is, every frame after it began.
	/// </summary>
	public static List<InputReciever> pokeDownPosList = new List<InputReciever>();

	static bool listening;

	/// <summary>
	/// Adds the receiver after those of the same or higher priority; the first one starts the
	/// dispatch on the shared update.
	/// </summary>
	public static void listenToPoke(List<InputReciever> list, InputReciever receiver)
	{
		if (!listening)
		{
			listening = true;
			GlobalDispatcher.SharedMonoBehavior.Update += DispatchPokes;
		}
		int index = list.FindIndex(r => r.priority < receiver.priority);
		list.Insert(index < 0 ? list.Count : index, receiver);
	}

	static void DispatchPokes()
	{
		if (Input.GetMouseButtonDown(0))
		{
			Poke(pokeStartList);
		}
		else if (Input.GetMouseButton(0))
		{
			Poke(pokeDownPosList);
		}
	}

	static void Poke(List<InputReciever> list)
	{
		InputVector2ValueObject poke = new InputVector2ValueObject(Input.mousePosition);
		foreach (InputReciever receiver in list.ToArray())
		{
			if (poke.hasBeenBlocked)
			{
				break;
			}
			receiver.recieverCallback(poke);
		}
	}
}
