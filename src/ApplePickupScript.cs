using UnityEngine;

/// <summary>
/// An apple dropped as loot ("ApplePickup"); tapping it adds one apple to the player's.
/// </summary>
public class ApplePickupScript : MonoBehaviour
{
	public void Clicked()
	{
		UserModel.CurrentUser.AppleCount++;
		Destroy(gameObject);
	}
}
