/*
 * A gem that travels a path when activated, snaps to finalPosition on arrival and then starts its
 * slot's fill effect. Hide deactivates it, rewinds its path and stops that effect.
 */
using UnityEngine;

public class Gem : MonoBehaviour {

	public enum GemId 
	{
		blue,
		orange,
		green,
		red,
		yellow
	}

	public GemId id;
	public GateGemFillEfect effect;
	public Transform finalPosition;

	public void Hide()
	{
		gameObject.SetActive(false);
		GetComponent<WhiteCat.PathDriver>().location = 0;
		effect.StopAnimation(gameObject);
	}
	public void Activate()
	{
		gameObject.SetActive(true);
		GetComponent<WhiteCat.PathDriver>().location = 0;
		MoveObjectAlongPath moveEffect = GetComponent<MoveObjectAlongPath>();
		moveEffect.enabled = true;
		// The handler is removed in EndMovement after the first arrival.
		moveEffect.EndMotion += EndMovement;
	}

	private void EndMovement(GameObject sender)
	{
		MoveObjectAlongPath moveEffect = GetComponent<MoveObjectAlongPath>();
		moveEffect.EndMotion -= EndMovement;
		moveEffect.enabled = false;
		// Puts the gem exactly on the marker, wherever the path left it.
		transform.position = finalPosition.position;
		Continue();

	}

	private void Continue()
	{
		effect.StartAnimation();
	}

	
}
