using UnityEngine;
using UnityEngine.UI;

public class SliderWithValue : MonoBehaviour{

	public Slider slider;
	public Text text;

	public string unit;
	public byte decimals = 2;

	void Start(){
		slider = gameObject.GetComponent<Slider>();
		slider.onValueChanged.AddListener(ChangeValue);
		ChangeValue(slider.value);
	}


	//This function is run every time the slider is moved
	void ChangeValue(float value){
		// The "n" format uses group separators; decimals 2 turns 1234.5 into "1,234.50".
		text.text = value.ToString("n"+decimals) + " " + unit;
	}
}
