using UnityEngine;
using Prime31.StateKit;

/// <summary>
/// The player is signed in to Parse: tells the rest of the game that the app and the monster are
/// ready.
/// </summary>
public class LoggedInState : SKState<MonoBehaviour>
{
	public override void begin()
	{
		Debug.Log("Logged in.");
		LoginController.OnMonsterReady();
		LoginController.OnAppInitialized();
	}

	public override void update(float deltaTime)
	{
	}
}
