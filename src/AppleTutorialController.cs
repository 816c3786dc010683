using UnityEngine;

/// <summary>
/// The apple game's first-play tutorial (AppleMiniGame.Tutorial). Its animation changes the text
/// through AppleTutorialAnimationHandler; the first throw ends it.
/// </summary>
public class AppleTutorialController : MonoBehaviour
{
	public void StartTutorial()
	{
		gameObject.SetActive(true);
	}

	public void TutorialThrowApple()
	{
		gameObject.SetActive(false);
	}
}
