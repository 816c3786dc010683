/*
 * Starts a given mini game only if it is enabled.
 */
using UnityEngine;

public class MiniGamesController : MonoBehaviour {
	void Awake()
	{
	}

	public void StartMiniGame(MiniGame Game)
	{
		if (Game.GameEnabled)
			Game.StartGame();
	}
}
