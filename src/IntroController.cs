/*
 * Decides whether to run the tutorial or skip it once a current user exists, and waits for the
 * login event if there is none at Start. The handler unsubscribes itself, so it runs only once.
 * Skipping hides the loading screen and raises tutorial-finished. Otherwise the end-of-frame
 * coroutine shows the loading screen.
 */
using UnityEngine;
using System.Collections;

public class IntroController : MonoBehaviour {
	[SerializeField] private bool doTutorialAnyway;
	private bool loadingScreenHidden;
	
	void Start () {
		if (UserModel.CurrentUser == null) {
			LoginController.OnUserReady += CheckForStartOfTutorial;
		} else {
			CheckForStartOfTutorial();
		}
        StartCoroutine(WaitForEndofFrame());
	}

    IEnumerator WaitForEndofFrame()
    {
        yield return new WaitForEndOfFrame();
        // A returning player's check may already have hidden it this frame.
        if (!loadingScreenHidden)
            GlobalDispatcher.ui.intro.loadingScreen.show.Invoke();
    }

	void CheckForStartOfTutorial () {
		LoginController.OnUserReady -= CheckForStartOfTutorial;
		
		if ( doTutorialAnyway || UserModel.CurrentUser.TutorialCheckpoint == 0) {
            LocalData.delete();
			GlobalDispatcher.ui.dialog.allowGenericDialogs.Invoke();
			GlobalDispatcher.monster.to.disableRotation.Invoke();
			StartTutorial();
		} else {
            loadingScreenHidden = true;
            GlobalDispatcher.ui.intro.loadingScreen.hide.Invoke();
			GlobalDispatcher.ui.intro.onTutorialFinished.Invoke();
		}
	}
	
	void StartTutorial () {
		// Loads the scene additively, so the current scene stays loaded, and then records the
		// start event.
		Application.LoadLevelAdditiveAsync("Tutorial");
		Mixpanel.SendEvent("ftue_start");
	}
}
