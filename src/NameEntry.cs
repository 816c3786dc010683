using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial's name entry canvas (Resources "NameEntryCanvas"): the monster's name and an okay
/// button.
/// </summary>
public class NameEntry : MonoBehaviour
{
	public Button OkayButton;
	public InputField NameInput;

	public void HideMenu()
	{
		gameObject.SetActive(false);
	}
}
