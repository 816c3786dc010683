using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dialog placed in the scene at a fixed position; its message is set before it shows.
/// </summary>
public class Dialog : DialogBase
{
	public DialogController.DialogPosition Position;

	public Text MessageText;

	public bool Visible
	{
		get { return gameObject.activeSelf; }
	}

	public void SetMessage(string message)
	{
		MessageText.text = message;
	}

	public override void ShowDialog()
	{
		ShowTime = Time.time;
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Ignored when not shown or shown for less than MinShowTime.
	/// </summary>
	public override void HideDialog()
	{
		if (!Visible || Time.time - ShowTime < MinShowTime)
		{
			return;
		}

		gameObject.SetActive(false);
		OnDialogDismissed();
	}
}
