/*
 * Tutorial state in which the player names the monster. It instantiates the name-entry canvas from
 * Resources and opens the touch keyboard. Submitting through the OK button or the end of editing
 * checks the name, stores it on the user's monster and hides the menu. After one second it
 * destroys the canvas and changes to TutorialMap, which begin registers.
 */
using System;
using System.Collections;
using Prime31.StateKit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutorialName : SKMecanimState<TutorialContext>
{
	GameObject NameEntryPrefab;
	NameEntry NameScript;
	TouchScreenKeyboard keyboard;
	UnityAction<string> DoneEditingListener;

	public override void begin()
	{
		_machine.addState(new TutorialMap());
		ShowNameEntry();
	}

	void ShowNameEntry()
	{
		NameEntryPrefab = UnityEngine.Object.Instantiate(Resources.Load("NameEntryCanvas")) as GameObject;
		NameScript = NameEntryPrefab.GetComponent<NameEntry>();

		NameScript.OkayButton.onClick.AddListener(CheckName);
		// Kept in a field so RemoveListener later gets the same delegate instance. A new lambda
		// would not match it.
		DoneEditingListener = delegate{ DoneEditing(NameScript.NameInput); };
		NameScript.NameInput.onEndEdit.AddListener(DoneEditingListener);
		NameScript.NameInput.ActivateInputField();
		keyboard = TouchScreenKeyboard.Open(NameScript.NameInput.text);
	}

	void DoneEditing(InputField input)
	{
		// End-of-edit events caused by a mouse press or a cancelled keyboard do not submit, which
		// leaves those cases to the OK button.
		if(!Input.GetKeyDown(KeyCode.Mouse0) && !keyboard.wasCanceled)
		{
			CheckName();
		}
	}

	void CheckName()
	{
		// An empty name leaves both listeners attached so the player can try again. A name of only
		// spaces is accepted.
		if(NameScript.NameInput.text == string.Empty)
		{
			Debug.LogWarning("User submitted empty string for monster name.");
			return;
		}

		// Listeners are removed before the one-second wait, so a second submission cannot start
		// another transition.
		NameScript.OkayButton.onClick.RemoveListener(CheckName);
		NameScript.NameInput.onEndEdit.RemoveListener(DoneEditingListener);

		UserModel.CurrentUser.Monster.Name = NameScript.NameInput.text;
		NameScript.HideMenu();
		_context.Dialog.HideAllDialog(false);
		GlobalDispatcher.SharedMonoBehavior.StartCoroutine(WaitThenTransition());
	}

	IEnumerator WaitThenTransition()
	{
		yield return new WaitForSeconds(1f);
		UnityEngine.Object.Destroy(NameScript.gameObject);
		_machine.changeState<TutorialMap>();
	}

	public override void update(float deltaTime, AnimatorStateInfo stateInfo)
	{

	}

	public override void end ()
	{
		base.end();
	}
}
