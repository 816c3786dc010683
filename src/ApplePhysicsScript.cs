using UnityEngine;

/// <summary>
/// On every apple of the apple game: whether it was thrown, hit the target or already played the
/// monster's hit animation. A thrown apple that misses is taken out of the game.
/// </summary>
public class ApplePhysicsScript : MonoBehaviour
{
	public AppleMiniGame GameController;
	public bool thrown;
	public bool hitTarget;
	public bool triggeredAnimation;

	public void AppleHitTarget()
	{
		hitTarget = true;
	}

	public void AppleMissedTarget(Vector3 missPosition)
	{
		if (thrown)
		{
			GameController.AppleStopped(gameObject);
		}
	}
}
