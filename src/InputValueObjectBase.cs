/*
 * Base for input values, holding a public blocked flag.
 */
using UnityEngine;

public class InputValueObjectBase  
{
	public bool hasBeenBlocked;
}
