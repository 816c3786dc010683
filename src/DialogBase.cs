using System;
using UnityEngine;

/// <summary>
/// Base of every dialog. DialogController fills in the settings from the dialog file and listens
/// for DialogDismissed to chain NextID.
/// </summary>
public abstract class DialogBase : MonoBehaviour
{
	public event Action<DialogBase> DialogDismissed;

	public bool ClickToDismiss { get; set; }

	/// <summary>
	/// Time.time when last shown.
	/// </summary>
	protected float ShowTime { get; set; }

	/// <summary>
	/// Also the PlayerPrefs key that counts its shows.
	/// </summary>
	public string DialogID { get; set; } = string.Empty;

	/// <summary>
	/// Empty, or a PlayerPrefs key that must exist before it shows.
	/// </summary>
	public string Prerequisite { get; set; } = string.Empty;

	public string NextID { get; set; } = string.Empty;

	public float MinShowTime { get; set; }

	/// <summary>
	/// Time.time from which a queued dialog may show.
	/// </summary>
	public float FireTime { get; set; }

	public DialogController.CoachmarkPosition coachmark { get; set; } = DialogController.CoachmarkPosition.None;

	public virtual void ShowDialog()
	{
	}

	public virtual void HideDialog()
	{
	}

	protected void OnDialogDismissed()
	{
		if (DialogDismissed != null)
		{
			DialogDismissed(this);
		}
	}
}
