using UnityEngine;

/// <summary>
/// A coach mark pointing at one part of the screen; DialogController shows it with a dialog.
/// </summary>
public class CoachmarkView : MonoBehaviour
{
	public DialogController.CoachmarkPosition Position;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
