/*
 * Input value wrapping one Vector2 alongside the inherited blocked flag.
 */
using UnityEngine;

public class InputVector2ValueObject : InputValueObjectBase 
{
	public 	Vector2 value;

	public InputVector2ValueObject(Vector2 inVec2)
	{
		this.value = inVec2;
	}
}
