/*
 * Drives the avatar animator's Mood float from step data and reports each change as a mood label
 * to Mixpanel and the static MoodUpdateEventHandler. StartMonsterMoodController needs animator set
 * first: it applies the stored Mood, then subscribes to step updates and to login, which fires a
 * greeting trigger three seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MonsterMoodController : MonoBehaviour {

    public class MoodControllerEventArgs : EventArgs
    {
        public string Mood;

        public MoodControllerEventArgs(string mood)
        {
            Mood = mood;
        }
    }

    public static event EventHandler<MoodControllerEventArgs> MoodUpdateEventHandler;

	[HideInInspector]
	public Animator animator;
	[HideInInspector]
	public float Mood = 1f;

	public void StartMonsterMoodController(){
		// turn to current mood
		onChangeMood(Mood);

		// subscribe to events
		StepCalculator.StepUpdateEventHandler += OnStepDataUpdate;
		LoginController.OnParseLoginComplete += GreetOnLogin;
	}

	void OnStepDataUpdate(object sender, StepCalculator.StepCalculatorEventArgs args){
			onChangeMood(args.OutputPercentage);
	}

	void GreetOnLogin(){
		StartCoroutine(WaitThenGreet());
	}

	IEnumerator WaitThenGreet(){
		yield return new WaitForSeconds(3f);
		animator.SetTrigger("Greeting");
	}

	/// <summary>
	/// Regaining focus also greets; the null check covers focus arriving before any avatar has set
	/// the animator.
	/// </summary>
	void OnApplicationFocus(bool didFocus) {
		if (didFocus && animator != null) {
			animator.SetTrigger("Greeting");
		}
	}

	void onChangeMood(float newMood){
		Mood = newMood;

		// animate to state
		animator.SetFloat ("Mood", Mood);

		// report the input, whatever it is
		ReportMood(Mood);
	}

	void ReportMood(float mood) {
		Dictionary<string, object> properties = new Dictionary<string, object>();

		string type = string.Empty;

		// The bands are checked in turn: 3 and up is ecstatic, 2 up to 3 is joyful, 1 up to 2 is
		// happy, 0.8 up to 1 is neutral and below 0.8 is unhappy. For example, 1.5 gives happy.
		if (mood >= 3)
		{
			type = "ecstatic";
		}
		if (mood < 3 && mood >= 2)
		{
			type = "joyful";
		}
		if (mood < 2 && mood >= 1)
		{
			type = "happy";
		}
		if (mood < 1 && mood >= 0.8f)
		{
			type = "neutral";
		}
		if (mood < 0.8f)
		{
			type = "unhappy";
		}

        properties.Add ("mood", type);

		Mixpanel.SendEvent("monster_mood_changed", properties );

		if (MoodUpdateEventHandler != null) {
			MoodUpdateEventHandler(this, new MoodControllerEventArgs(type));
		}
	}
}
