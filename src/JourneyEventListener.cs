/*
 * Logs step and journey progress for debugging. Start attaches two handlers to static events on
 * StepCalculator and JourneyController, and OnDestroy detaches them.
 */
using UnityEngine;

public class JourneyEventListener : MonoBehaviour {


	// Use this for initialization
	void Start () {
		StepCalculator.StepUpdateEventHandler += StepUpdate;
		JourneyController.JourneyUpdated += JourneyUpdated;
	}

	/// <summary>
	/// The events are static, so without these removals they would keep calling handlers on a
	/// destroyed component.
	/// </summary>
	void OnDestroy () {
		StepCalculator.StepUpdateEventHandler -= StepUpdate;
		JourneyController.JourneyUpdated -= JourneyUpdated;
	}

    void JourneyUpdated(object sender, JourneyUpdatedEventArgs e)
    {
        Debug.Log(string.Format("JourneyUpdatedEvent received containing the following data:" +
        "CurrentFloobits = {0}, CurrentWorld = {1}, CurrentWorldProgressPercent = {2}, CurrentETAToNextWorld = {3}, CurrentETA.Days = {4}, CurrentETA.Hours = {5}", 
            e.CurrentFloobits, e.CurrentWorld, e.CurrentWorldProgressPercent, e.CurrentETAToNextWorld, e.CurrentETAToNextWorld.Days, e.CurrentETAToNextWorld.Hours));
    }

    void StepUpdate(object sender, StepCalculator.StepCalculatorEventArgs e)
    {
		// The floobit count is read from the StepCalculator singleton, not from the event
		// arguments e.
		Debug.Log(string.Format("StepUpdate event received. CurrentFloobits = {0}", SA_Singleton<StepCalculator>.instance.GetFloobits()));
    }
}
