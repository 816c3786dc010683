/*
 * Tutorial state in which the player taps the egg open. begin blocks interaction, hides the
 * main-screen buttons and shows the first egg dialog. update sends each mouse press to whatever
 * handlers are on DidClick. Three taps open the egg. If the player stops, a reminder appears, and
 * after a further timeout the egg breaks on its own. The hatch wait then ends after a fixed delay
 * or on a click, and the state moves to TutorialName.
 */
using System;
using System.Collections;
using Prime31.StateKit;
using UnityEngine;


public class TutorialEgg : SKMecanimState<TutorialContext>
{
	private float TapEggReminderTime = 5f;
	private float TapEggReminder;

	private int EggTaps;
	private int TapsUntilEggOpens = 3;

	float TapEggAutoBreakTime = 10f;
	float DialogDelayAfterHatch = 6.5f;
	float TransitionDelay = 1f;

	bool reminderShown = false;

	bool ignoreCoroutine = false;

	Action DidClick;

	public override void begin()
	{
		GlobalDispatcher.monster.to.disableInteraction();
		LootDropController.instance.DisableLootDrops();
		UIEvents.instance.OnTutorialStarted();

		TapEggReminder = Time.time + TapEggReminderTime;
		_context.Dialog.ShowDialogForID("egg00");
		DisableMainscreenButtons();
		// TutorialName has to be registered here before WaitThenTransition can change to it.
		_machine.addState(new TutorialName());

		DidClick += AdvanceEgg;
	}

	private void DisableMainscreenButtons()
	{
		foreach(var uiElement in _context.MainScreenUIElements)
		{
			if(uiElement.Key == "MainMoreButton")
			{
				uiElement.Value.GetComponent<MainMoreButton>().okayToAppear = false;
			}
			uiElement.Value.SetActive(false);
		}
	}

	public override void update(float deltaTime, AnimatorStateInfo stateInfo)
	{
		if(Input.GetMouseButtonDown(0) && DidClick != null)
		{
			DidClick();
		}

		if(Time.time > TapEggReminder && EggTaps < TapsUntilEggOpens)
		{
			if(!reminderShown)
			{
				// Turns the relative 10 s into an absolute deadline, only once thanks to
				// reminderShown. A reminder shown at t = 5.2 auto-breaks at t = 15.2.
				TapEggAutoBreakTime += Time.time;
				_context.Dialog.ClickToDismissDialogEnabled = false;
				_context.Dialog.ShowDialogForID("egg01");
				reminderShown = true;
			}
			else if(Time.time > TapEggAutoBreakTime)
			{
				DidClick -= AdvanceEgg;
				GlobalDispatcher.SharedMonoBehavior.StartCoroutine(WaitToShowHatchDialog());
				// Setting the tap count to the limit makes the outer condition false, so this
				// block runs only once.
				EggTaps = TapsUntilEggOpens;
				_context.MonsterAnimator.SetInteger("EggTaps", EggTaps);
			}
		}
	}
	
	void AdvanceEgg()
	{
		if(EggTaps < TapsUntilEggOpens)
		{
			EggTaps++;
			_context.MonsterAnimator.SetInteger("EggTaps", EggTaps);
		}
		
		if(EggTaps >= TapsUntilEggOpens)
		{
			// Removing AdvanceEgg keeps later clicks from counting taps or starting the hatch wait
			// again.
			DidClick -= AdvanceEgg;
			GlobalDispatcher.SharedMonoBehavior.StartCoroutine(WaitToShowHatchDialog());
		}
		
	}

	IEnumerator WaitToShowHatchDialog()
	{
		_context.Dialog.HideAllDialog(false);
		_context.Dialog.ClickToDismissDialogEnabled = false;
		// A click during the hatch delay skips the rest of the wait.
		DidClick += ClickToTransition;

		yield return new WaitForSeconds(DialogDelayAfterHatch);
		DidClick -= ClickToTransition;
		// ignoreCoroutine is set when a click already started the transition, so the transition
		// does not start twice.
		if(!ignoreCoroutine)
			GlobalDispatcher.SharedMonoBehavior.StartCoroutine(WaitThenTransition());
	}

	void ClickToTransition()
	{
		DidClick -= ClickToTransition;
		ignoreCoroutine = true;
		GlobalDispatcher.SharedMonoBehavior.StartCoroutine(WaitThenTransition());
	}

	IEnumerator WaitThenTransition()
	{
		_context.Dialog.ShowDialogForID("egg02");
		yield return new WaitForSeconds(TransitionDelay);

		_machine.changeState<TutorialName>();
	}

	public override void end ()
	{
		base.end();
	}
}
