/*
 * Button for one tracking service: shows DataServiceName as its label on Start and lets a caller
 * set its icon.
 */
using UnityEngine;
using UnityEngine.UI;


public class DataTrackingButtonScript : MonoBehaviour
{
	public string DataServiceName;
	public Text buttonText;
	public Button selectButton;


	// Use this for initialization
	void Start ()
	{
		buttonText.text = DataServiceName;
	}
	
	public void SetIcon(Sprite icon) {

		var image = selectButton.GetComponent<Image> ();
		image.sprite = icon;
	}
}
