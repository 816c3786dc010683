using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class QuestStepMeterButton : StepMeterButton {
	public Slider TeamMeter;

	void Start () {
	}
	
	void Update () {
	
	}

	void UpdateTeamMeterValue (int teamTotal) {
		// Update team meter before user meter to make it seem as if the progress
		// for team meter was just caused by the current user that just logged steps
		int delta = teamTotal - (int)TeamMeter.value;
		// The meter only moves forward; e.g. value 500, a team total of 800 tweens to 800.
		if (delta > 0 && TeamMeter.maxValue > 0 && delta > 0) {
			int sliderEndValue = (int)TeamMeter.value + delta;

			// Slider clamps to maxValue, so raise it before tweening past it.
			if (sliderEndValue > TeamMeter.maxValue) {
				TeamMeter.maxValue = sliderEndValue;
			}

			TeamMeter.DOValue (sliderEndValue, FillTweenDuration, true).OnComplete (() => {
				if (sliderEndValue > TeamMeter.maxValue) {
					TeamMeter.maxValue = sliderEndValue;
				}
			});
		}
	}
}
