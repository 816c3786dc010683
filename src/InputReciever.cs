/*
 * Pairs an integer priority with a callback that receives a Vector2 input value object.
 */
using UnityEngine;

public class InputReciever  
{
	public int priority;
	public RecieverCallback recieverCallback;

	public InputReciever(int in_priority, RecieverCallback in_callback)
	{
		priority = in_priority;
		recieverCallback = in_callback;
	}


	public delegate void RecieverCallback(InputVector2ValueObject obj );
}
