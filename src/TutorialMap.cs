/*
 * Final tutorial state, which leads the player from the main screen to the map, the step tracker
 * and back to the monster. Each step shows a dialog and coach mark, then subscribes to the one UI
 * event or screen click that leads to the next step. Most handlers unsubscribe themselves so each
 * fires once. ShowingMap tracks which screen is shown, and DidClick, fired from update on mouse
 * press, carries the click-driven steps. A tracker login success can arrive at any point after
 * begin, and a monster-button press after the map-monster dialog ends the tutorial through
 * ShowFinishDialog, which saves the DONE checkpoint and switches to IdleState.
 */
using System;
using System.Collections;
using Prime31.StateKit;
using UnityEngine;
using UnityEngine.UI;


public class TutorialMap : SKMecanimState<TutorialContext>
{
	const float GoToMonsterPromptDelay = 5f;
	Button MapButton;
	Button TrackerButton;
	/// <summary>
	/// Set true by map-button clicks and false by monster-button clicks, through the anonymous
	/// handlers added in begin.
	/// </summary>
	bool ShowingMap;

	Action DidClick;
	/// <summary>
	/// Kept so that exact coroutine instance can later be passed to StopCoroutine.
	/// </summary>
	IEnumerator GoToMonsterPromptCoroutine;

	public override void begin()
	{
		// Added first, as a finished tutorial changes to it at once below.
		_machine.addState(new IdleState());
		if(UserModel.CurrentUser.TutorialCheckpoint >= TutorialController.Checkpoint.DONE)
		{
			OkToShowMorebutton();
			// A finished user skips every step, and ShowFinishDialog runs with null arguments,
			// which it never reads.
			ShowFinishDialog(null, null);
			return;
		}
		_context.Dialog.ShowDialogForID("home00");
		_context.Dialog.ShowDialogForID("map00");
		_context.Dialog.ShowCoachMark(DialogController.CoachmarkPosition.Map);

		foreach(var uiElement in _context.MainScreenUIElements)
		{
			if(uiElement.Key == "MainMapButton")
			{
				MapButton = uiElement.Value.GetComponent<Button>();
				MapButton.gameObject.SetActive(true);
			}
			
			if(uiElement.Key == "StepMeterButton")
			{
				TrackerButton = uiElement.Value.GetComponent<Button>();
			}
		}

		TrackingServiceController.OnTrackerLoginSuccess += CueShowingMapMonsterDialog;

		UIEvents.instance.MapButtonClicked += MapButtonClicked;
		// Handlers run in the order they were added, so MapButtonClicked runs before ShowingMap
		// becomes true.
		UIEvents.instance.MapButtonClicked += delegate { ShowingMap = true; };
		UIEvents.instance.MonsterButtonClicked += delegate { ShowingMap = false; };
	}

	void MapButtonClicked(object sender, EventArgs e)
	{
		_context.Dialog.HideAllDialog(false);
		_context.Dialog.HideCoachMark(DialogController.CoachmarkPosition.Map);
		// Unsubscribing keeps later map clicks from restarting the tracker step.
		UIEvents.instance.MapButtonClicked -= MapButtonClicked;

		OkToShowMorebutton();
		GlobalDispatcher.SharedMonoBehavior.StartCoroutine(WaitThenShowTrackerDialog());
	}

	IEnumerator WaitThenShowTrackerDialog()
	{
		yield return new WaitForSeconds(0.5f);

		_context.Dialog.ShowCoachMark(DialogController.CoachmarkPosition.Tracker);
		_context.Dialog.ShowDialogForID("tracker00");

		// From now on, leaving the map, opening the monster or dismissing the tracker menu queues
		// the tracker reminder.
		UIEvents.instance.MapButtonClicked += TrackerReminderCoroutine;
		UIEvents.instance.MonsterButtonClicked += TrackerReminderCoroutine;
		UIEvents.instance.TrackerMenuDismissClicked += TrackerReminderCoroutine;
		TrackerButton.gameObject.SetActive(true);
		UIEvents.instance.StepTrackerButtonClicked += TrackerButtonClicked;
	}

	void TrackerButtonClicked(object sender, EventArgs e)
	{
		UIEvents.instance.StepTrackerButtonClicked -= TrackerButtonClicked;
		_context.Dialog.HideCoachMark(DialogController.CoachmarkPosition.Tracker);
		_context.Dialog.HideAllDialog(true);
		// Restores click-to-dismiss, which the reminder coroutine turns off.
		_context.Dialog.ClickToDismissDialogEnabled = true;
	}

	void CueShowingMapMonsterDialog()
	{
		TrackingServiceController.OnTrackerLoginSuccess -= CueShowingMapMonsterDialog;

		// On the map the dialog appears at once. Otherwise the map button's reminder handler is
		// swapped out, so the next map click shows the dialog instead.
		if(ShowingMap)
		{
			ShowMapMonsterDialog();
		}
		else
		{
			UIEvents.instance.MapButtonClicked -= TrackerReminderCoroutine;
			UIEvents.instance.MapButtonClicked += ShowMapMonsterDialogWhenMapButtonClicked;
		}
	}

	void ShowMapMonsterDialogWhenMapButtonClicked(object sender, EventArgs e)
	{
		Debug.Log("ShowMapMonsterDialogWhenMapButtonClicked: " + UserModel.CurrentUser.TutorialCheckpoint);
		UIEvents.instance.MapButtonClicked -= ShowMapMonsterDialogWhenMapButtonClicked;

		// Skipped if the tutorial was finished before the player returned to the map.
		if(UserModel.CurrentUser.TutorialCheckpoint != TutorialController.Checkpoint.DONE)
		{
			ShowMapMonsterDialog();
		}
	}

	void TrackerReminderCoroutine(object sender, EventArgs e)
	{
		UIEvents.instance.StepTrackerButtonClicked += TrackerButtonClickedWhileShowingTrackerReminder;
		GlobalDispatcher.SharedMonoBehavior.StartCoroutine(WaitThenShowTrackerReminder());
	}

	IEnumerator WaitThenShowTrackerReminder()
	{
		yield return new WaitForSeconds(0.5f);
		_context.Dialog.ClickToDismissDialogEnabled = false;
		_context.Dialog.ShowCoachMark(DialogController.CoachmarkPosition.Tracker);
		_context.Dialog.ShowDialogForID("tracker01");
	}

	void TrackerButtonClickedWhileShowingTrackerReminder(object sender, EventArgs e)
	{
		UIEvents.instance.StepTrackerButtonClicked -= TrackerButtonClickedWhileShowingTrackerReminder;
		_context.Dialog.HideAllDialog(true);
	}

	void ShowMapMonsterDialog()
	{
		Debug.Log("ShowMapMonsterDialog" + UserModel.CurrentUser.TutorialCheckpoint);
		TrackingServiceController.OnTrackerLoginSuccess -= ShowMapMonsterDialog;

		_context.Dialog.HideCoachMark(DialogController.CoachmarkPosition.Tracker);
		// Once the tracker is connected, none of the three tracker-reminder triggers should fire
		// again.
		UIEvents.instance.MapButtonClicked -= TrackerReminderCoroutine;
		UIEvents.instance.MonsterButtonClicked -= TrackerReminderCoroutine;
		UIEvents.instance.TrackerMenuDismissClicked -= TrackerReminderCoroutine;
		
		_context.Dialog.ShowCoachMark(DialogController.CoachmarkPosition.MapMonster);
		_context.Dialog.ShowDialogForID("map01");
		_context.Dialog.ClickToDismissDialogEnabled = true;

		// The next screen click moves on to the balloon step, while a monster-button press
		// finishes the tutorial from any later step.
		DidClick += ShowBalloonDialog;

		UIEvents.instance.MonsterButtonClicked += ShowFinishDialog;

		// Paired with OnUserReleasedFromMapTutorial in HideBalloonCoachMark.
		UIEvents.instance.OnUserLockedIntoMapTutorial();
	}

	void ShowBalloonDialog()
	{
		DidClick -= ShowBalloonDialog;
		_context.Dialog.HideAllDialog(true);
		GlobalDispatcher.SharedMonoBehavior.StartCoroutine(WaitThenShowBalloonDialog());
	}

	IEnumerator WaitThenShowBalloonDialog()
	{
		DidClick -= ShowBalloonDialog;
		_context.Dialog.HideAllDialog(true);
		yield return new WaitForSeconds(0.5f);
		_context.Dialog.ShowCoachMark(DialogController.CoachmarkPosition.Balloon);
		_context.Dialog.ShowDialogForID("map02");

		// Added only after the 0.5 s wait, so clicks during that wait do nothing.
		DidClick += HideBalloonCoachMark;
	}

	void HideBalloonCoachMark()
	{
		DidClick -= HideBalloonCoachMark;
		_context.Dialog.HideCoachMark(DialogController.CoachmarkPosition.Balloon);
		UIEvents.instance.OnUserReleasedFromMapTutorial();

		GoToMonsterPromptCoroutine = WaitThenShowGoToMonsterPrompt();
		// A monster-button press during the 5 s wait cancels the prompt, so it cannot appear after
		// the player has already left the map.
		UIEvents.instance.MonsterButtonClicked += MonsterButtonClickedWhileGoToMonsterPromptWasWaiting;
		GlobalDispatcher.SharedMonoBehavior.StartCoroutine(GoToMonsterPromptCoroutine);
	}

	void MonsterButtonClickedWhileGoToMonsterPromptWasWaiting(object sender, EventArgs e)
	{
		UIEvents.instance.MonsterButtonClicked -= MonsterButtonClickedWhileGoToMonsterPromptWasWaiting;
		GlobalDispatcher.SharedMonoBehavior.StopCoroutine(GoToMonsterPromptCoroutine);
	}

	IEnumerator WaitThenShowGoToMonsterPrompt()
	{
		yield return new WaitForSeconds(GoToMonsterPromptDelay);

		// Shown only if the player is still on the map when the delay ends.
		if(ShowingMap)
		{
			_context.Dialog.ClickToDismissDialogEnabled = false;
			_context.Dialog.ShowDialogForID("map03");
			_context.Dialog.ShowCoachMark(DialogController.CoachmarkPosition.MonsterButton);
			UIEvents.instance.MonsterButtonClicked += HideGoToMonsterPrompt;
		}
	}

	void HideGoToMonsterPrompt(object sender, EventArgs e)
	{
		UIEvents.instance.MonsterButtonClicked -= HideGoToMonsterPrompt;
		_context.Dialog.HideCoachMark(DialogController.CoachmarkPosition.Map);
		_context.Dialog.HideDialog(DialogController.DialogPosition.NarratorUpperLeft);
	}

	void ShowFinishDialog(object sender, EventArgs e)
	{
		UIEvents.instance.MapButtonClicked -= ShowMapMonsterDialogWhenMapButtonClicked;
		_context.Dialog.HideCoachMark(DialogController.CoachmarkPosition.Map);
		_context.Dialog.HideDialog(DialogController.DialogPosition.NarratorUpperLeft);

		UIEvents.instance.MonsterButtonClicked -= ShowFinishDialog;
		_context.Dialog.HideAllDialog(true);
		_context.Dialog.ClickToDismissDialogEnabled = true;
		_context.Dialog.ShowDialogForID("tutorialFinish00");
		_context.Dialog.ShowDialogForID("tutorialFinish01");

		// Saved before the state change, so on a later run begin takes the early finish path.
		UserModel.CurrentUser.TutorialCheckpoint = TutorialController.Checkpoint.DONE;
		UserModel.CurrentUser.Save();
		_context.CurrentCheckpoint = TutorialContext.TutorialCheckpoint.TutorialComplete;
		_context.MonsterEvolutionController.okayToEvolve = true;
		// IdleState was added at the top of begin, so this change works on both the normal path
		// and the early-finish path.
		_machine.changeState<IdleState>();
		UIEvents.instance.OnTutorialFinished();
		GlobalDispatcher.monster.to.enableInteraction();
		GlobalDispatcher.ui.intro.onTutorialFinished();
	}

	void OkToShowMorebutton()
	{
		foreach(var uiElement in _context.MainScreenUIElements)
		{
			if(uiElement.Key == "MainMoreButton")
			{
				uiElement.Value.GetComponent<MainMoreButton>().okayToAppear = true;
			}
		}
	}

	public override void update(float deltaTime, AnimatorStateInfo stateInfo)
	{
		// The one place DidClick fires. The handlers on it decide what a click does at each step.
		if(Input.GetMouseButtonDown(0) && DidClick != null)
		{
			DidClick();
		}
	}
}
