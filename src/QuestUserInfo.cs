/*
 * Displays one quest member's name by setting a UI text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestUserInfo : MonoBehaviour {

	public Text username;

	public void UpdateInfo(string name) {
		username.text = name;
	}

}
