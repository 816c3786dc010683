using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene
{
	/// <summary>
	/// "DialogCanvas": the DialogController with its dialog file and prefabs (src/Resources), a coach
	/// mark for each position and the scene dialog the tutorial hides by position.
	/// </summary>
	static void BuildDialogs()
	{
		GameObject canvas = new GameObject("DialogCanvas");
		DialogController dialogs = canvas.AddComponent<DialogController>();
		SetField(dialogs, "DialogResourceFile", Resources.Load<TextAsset>("DialogResourceFile"));
		dialogs.NarratorPrefab = Resources.Load<GameObject>("NarratorPrefab");
		dialogs.SpeechBubbleLeftPrefab = Resources.Load<GameObject>("SpeechBubbleLeftPrefab");
		dialogs.SpeechBubbleRightPrefab = Resources.Load<GameObject>("SpeechBubbleRightPrefab");
		dialogs.ModalPrefab = Resources.Load<GameObject>("ModalPrefab");
		dialogs.GenericYesNoPrefab = Resources.Load<GameObject>("GenericYesNoPrefab");
		dialogs.GenericInputPrefab = Resources.Load<GameObject>("GenericInputPrefab");
		dialogs.GenericEditorPrefab = Resources.Load<GameObject>("GenericEditorPrefab");

		Array positions = Enum.GetValues(typeof(DialogController.CoachmarkPosition));
		CoachmarkView[] coachmarks = new CoachmarkView[positions.Length - 1];
		for (int i = 0; i < coachmarks.Length; i++)
		{
			coachmarks[i] = Child(canvas, positions.GetValue(i) + "Coachmark").AddComponent<CoachmarkView>();
			coachmarks[i].Position = (DialogController.CoachmarkPosition)positions.GetValue(i);
		}
		SetField(dialogs, "Coachmarks", coachmarks);

		Dialog narrator = Child(canvas, "NarratorUpperLeft").AddComponent<Dialog>();
		narrator.Position = DialogController.DialogPosition.NarratorUpperLeft;
		narrator.MessageText = narrator.gameObject.AddComponent<Text>();
		SetField(dialogs, "Dialogs", new Dialog[] { narrator });
	}

	/// <summary>
	/// An inactive child, as coach marks and scene dialogs wait in the scene.
	/// </summary>
	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		child.SetActive(false);
		return child;
	}
}
