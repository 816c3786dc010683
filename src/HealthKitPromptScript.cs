using UnityEngine;
using System.Collections;

public class HealthKitPromptScript : MenuVisibility
{

	void Awake()
	{
		//Listen for a UI event, and show the prompt when an event is posted
		SA_Singleton<UIEvents>.instance.HealthKitPrompt += 
		(sender, e) => 
		{
			ShowMenu();

			// The handle is kept so OnClick can stop the timer; firing the event again stops the
			// earlier timer before its handle is replaced.
			if (DismissTimerCouroutine != null)
				StopCoroutine(DismissTimerCouroutine);
			DismissTimerCouroutine = WaitThenClickAnyway();
			StartCoroutine(DismissTimerCouroutine);			
		};
	}


	//Clicking on the prompt will fire an event, which will bring us to the Health Fit window
	public void OnClick()
	{
		DataTrackingArgs args = new DataTrackingArgs();
		args.DataServiceName = "Health App";

		SA_Singleton<UIEvents>.instance.OnDataTrackingButtonClicked(args);

		// Also runs when the timer calls OnClick itself, where it stops the coroutine already in
		// progress.
		StopCoroutine(DismissTimerCouroutine);
		HideMenu();
	}


    //When a user sets tracking to "Health App" the "Authorize Access" prompt will disappear after a while if they don't click on it
    private IEnumerator DismissTimerCouroutine;
	/// <summary>
	/// After ten seconds without a tap the prompt acts as if tapped, opening the data access screen
	/// anyway.
	/// </summary>
	IEnumerator WaitThenClickAnyway()
	{
		//The user has 10 seconds to click
        yield return new WaitForSeconds(10);

		//If they don't, the prompt will trigger the Data Access Screen to appear
		OnClick();
	}

	
}
