/*
 * Keeps references to a tutorial panel and its text, and can replace that text or deactivate the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppleTutorialAnimationHandler : MonoBehaviour
{
	public GameObject TutorialParent;
	public Text TutorialText;
	
	void ChangeText(string text)
	{
		TutorialText.text = text;
	}

	void HideTutorial()
	{
		TutorialParent.gameObject.SetActive(false);
	}
}
