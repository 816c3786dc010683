/*
 * Connects step tracking to Google Fit through calls on the current Unity activity on Android.
 * Results return as JSON strings through TrackingPluginListener events, which the constructor
 * subscribes to. Today's total comes from an hourly query whose records are summed and raised
 * through OnDataFetchComplete, either on demand or from a polling coroutine. History runs as a
 * chain: QueryHistoricalData clears the shared record list and requests ten days of hourly data.
 * The hourly handler appends those records and requests daily data back a year, and the daily
 * handler appends again and raises OnHistoryDataFetchComplete with the combined list.
 */
using System;
using System.Collections.Generic;
using Parse;
using UnityEngine;

//API for Google Fit Platform on Android.

public class GoogleFitApiController : BaseDataController
{
	public GoogleFitApiController()
	{
		// Subscribing here is what routes native replies into the DoneFetching handlers and the
		// login handlers; each instance adds its own handlers to the listener's events.
		InitializeNativePluginListeners();
	}

	/// <summary>
	/// PlayerPrefs key read by GetTimeOfLastActivityQuery.
	/// </summary>
	private static string LAST_ACTIVITY_QUERY_KEY = "LastActivityQuery";
	/// <summary>
	/// Offset of the hourly range start, GetBeginningOfDay(-10); the daily range ends at
	/// GetEndOfDay(-11), the day before.
	/// </summary>
	private static int NUM_DAYS_OF_HOURLY_DATA = 10;
	/// <summary>
	/// Offset of the daily range start, GetBeginningOfDay(-365).
	/// </summary>
	private static int NUM_DAYS_FOR_ALLTIME_DATA = 365;

	/// <summary>
	/// Accumulates dateTime/value records across the hourly and daily callbacks; it is cleared only
	/// in QueryHistoricalData, so records from a previous run remain unless a history request
	/// starts there.
	/// </summary>
	List<object> activitiesTransform = new List<object>();

	public override TrackingTypeEnum TrackingCapabilities
	{
		// Step, calorie and sleep are advertised, but the polling and history switches act only on
		// step; other types send no request and so raise no event.
		get { return TrackingTypeEnum.step | TrackingTypeEnum.calorie | TrackingTypeEnum.sleep; }
	}


    public override void InitializeNativePluginListeners()
	{
		SA_Singleton<TrackingPluginListener>.instance.NativeStepsTodayCallback += DoneFetchingTodayDataFromGoogle;
		SA_Singleton<TrackingPluginListener>.instance.NativeDailyStepHistoryCallback += DoneFetchingDailyDataFromGoogle;
		SA_Singleton<TrackingPluginListener>.instance.NativeHourlyStepHistoryCallback += DoneFetchingHourlyDataFromGoogle;
     	SA_Singleton<TrackingPluginListener>.instance.NativeLoginComplete += OnLoginComplete;
		SA_Singleton<TrackingPluginListener>.instance.NativeLoginFailed += FailLogin;
	}


	//Launch the GoogleFitApiController.java login process. (See native Android code)
	public override void Login()
	{
		// With no connection the failure is reported at once, before the platform check.
		if(!NetworkMonitor.ConnectionAvailable)
		{
			FailLogin("No Internet Connection");
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			// The call is queued onto the main thread, so Login returns before the native request
			// is made.
			ParseProcessQueue.QueueOnMainThread(() => {
				AndroidJavaClass jc       = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject jo      = jc.GetStatic<AndroidJavaObject>("currentActivity");
				// The native login reports its result to the listener: LoginComplete or LoginFailed.
				jo.Call("RequestGoogleFit", new object[]{"TrackingPluginListener"});
			});
		}
		else
		{
			FailLogin("Not Android");	
		} 
	}


	public override void QueryForUserData()
	{
	}


	//Query Google Fit for the current day's steps.
	public override void QueryForTrackingData(TrackingTypeEnum type)
	{
		// UTC, as the trailing Z says.
		string endTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
		// The type argument is not consulted: today's steps are always requested.
		string startTime = GetBeginningOfDay(0);

		RequestHourlyActivityData(startTime, endTime, "StepsTodayCallback");
	}



	public override void QueryForHistoricalTrackingData(TrackingTypeEnum type, int numDays)
	{
		QueryHistoricalData(type, numDays);
	}



	public override void StartPollingForTrackingData(TrackingTypeEnum type, int updateTime) 
	{
		// Queued so the state change and StartCoroutine happen on the main thread; calling again
		// while a loop runs starts a second coroutine alongside the first.
		ParseProcessQueue.QueueOnMainThread(() => {
			KeepPolling = true;
			TrackingType = type;
			GlobalDispatcher.SharedMonoBehavior.StartCoroutine(PollForActivityData(updateTime));
		});
	}


	public override void StopPolling()
	{
		// A running coroutine sees this only when its current wait ends, then exits without
		// another request.
		KeepPolling = false;
		IsPolling = false;
	}



	public override bool IsLoggedIn() 
	{
		// Off Android this returns false without touching Java; on Android the call runs
		// synchronously on the calling thread, unlike the queued requests.
		if(Application.platform != RuntimePlatform.Android)
		{
			return false;
		}

		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

		return jo.Call<bool>("isGoogleFitConnected");
	}


 	public override Sprite GetIcon() 
	{
		return Resources.Load<Sprite>("FitIcon");
	}


	private void FailLogin(string message)
	{
		// Every login failure from this class carries code 400 with the given message.
		TrackerFailureArgs args  = new TrackerFailureArgs(400, message);
		OnLoginFailed(args);
	}




	//Returns the time of the last saved activity query, or one day ago if none was saved.
	private string GetTimeOfLastActivityQuery() 
	{
		// The default is one day before now, in the same UTC format as the query times; a stored
		// value is returned as saved.
		string timeOfLastQuery = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

		if(PlayerPrefs.HasKey(LAST_ACTIVITY_QUERY_KEY)) 
		{
			timeOfLastQuery = PlayerPrefs.GetString(LAST_ACTIVITY_QUERY_KEY);
		}
		return timeOfLastQuery;
	}

	//Forward a call to GoogleFitApiController.java
	private void RequestHourlyActivityData(string startTime = "", string endTime = "", string callback = "")
	{
		// Off Android nothing is requested, so no callback follows and no completion event is
		// raised.
		if(Application.platform != RuntimePlatform.Android)
		{
			return;
		}

		ParseProcessQueue.QueueOnMainThread(() => {
			AndroidJavaClass jc  = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

			try
			{
				// Sends the range start and end, the listener object name and the callback name;
				// an exception is reported to HMMixpanel and swallowed, so no callback follows
				// either.
				jo.Call("QueryFitnessDataHourly", new object[]{startTime, endTime, "TrackingPluginListener", callback});

	        }
	        catch
	        {
	            HMMixpanel.SendError("GoogleFitApiController: error sending QueryFitnessDataHourly to Android.", string.Empty);
	        }
	    });
	    

	}



	//Forward a call to GoogleFitApiController.java
	private void RequestDailyActivityData(string startTime = "", string endTime = "", string callback = "")
	{
		if(Application.platform != RuntimePlatform.Android)
		{
			return;
		}

		ParseProcessQueue.QueueOnMainThread(() => {
			AndroidJavaClass jc  = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

			try
			{
				// Same arguments and failure handling as the hourly request, at daily resolution.
				jo.Call("QueryFitnessDataDaily", new object[]{startTime, endTime, "TrackingPluginListener", callback});

	        }
	        catch
	        {
	            HMMixpanel.SendError("GoogleFitApiController: error sending QueryFitnessDataDaily to Android.", string.Empty);
	        }
	    });
	    
	}



	private System.Collections.IEnumerator PollForActivityData(int pollingTime = 5)
	{
		while(KeepPolling) 
		{
    		// IsPolling stays true from each request until its wait ends, then is false only while
    		// the loop re-checks KeepPolling.
    		IsPolling = true;

			DateTime currentTime = DateTime.UtcNow;
			string endTime       = currentTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
			string startTime     = GetBeginningOfDay(0);


			switch(TrackingType)
			{
				case TrackingTypeEnum.step:
					RequestHourlyActivityData(startTime, endTime, "StepsTodayCallback");
				break;

				default:
				break;

			}

			// Requests are spaced by pollingTime seconds counted from queuing the request, not
			// from its reply.
			yield return new WaitForSeconds(pollingTime);

			IsPolling = false;
		}
    }



	//Parse the JSON that was sent to us from Google Fit in GoogleFitApiController.java
	public void DoneFetchingTodayDataFromGoogle(string stepString)
	{
       	// Sums Steps over every record whatever its key; for example, three records holding Steps
       	// 120, Steps 30 and no Steps give 150, and an empty object gives 0.
       	int accumSteps = 0;
        Dictionary<string, object> stepsDictionary = Facebook.MiniJSON.Json.Deserialize(stepString) as Dictionary<string, object>;
		
		//Iterate over everything in the response from Google Fit
        foreach(string key in stepsDictionary.Keys)
        {
			Dictionary<string, object> props = stepsDictionary[key] as Dictionary<string, object>;

			//If steps are present in this hour's record, add them
            if(props.ContainsKey("Steps"))
			{
                // Parsing the text form accepts the value whether the JSON holds it as a number or
                // a string.
                accumSteps += Int32.Parse(props["Steps"].ToString());
			}
        }

		// Stored before listeners are notified.
		lastTrackingValue = accumSteps;

		OnDataFetchComplete(new TrackerEventArgs(accumSteps, TrackingType));
	}



	//Parse the JSON that was sent to us from Google Fit in GoogleFitApiController.java
	public void DoneFetchingHourlyDataFromGoogle(string stepString)
	{
        Dictionary<string, object> activities = Facebook.MiniJSON.Json.Deserialize(stepString) as Dictionary<string, object>;

		// A reply that does not parse to an object adds no records, but the daily request below is
		// still made, so the chain continues.
		if(activities is Dictionary<string, object>)
		{
        	BuildActivityRecordList( activities );
		}

		// The daily range is GetBeginningOfDay(-365) to GetEndOfDay(-11), ending the day before
		// the hourly range starts.
		string endTime   = GetEndOfDay(-(NUM_DAYS_OF_HOURLY_DATA+1));
		string startTime = GetBeginningOfDay(-NUM_DAYS_FOR_ALLTIME_DATA);      // one year ago

		RequestDailyActivityData(startTime, endTime, "DailyStepHistoryCallback");

	}



	//Parse the JSON that was sent to us from Google Fit in GoogleFitApiController.java
	public void DoneFetchingDailyDataFromGoogle(string stepString)
	{
	    Dictionary<string, object> activities = Facebook.MiniJSON.Json.Deserialize(stepString) as Dictionary<string, object>;

		if(activities is Dictionary<string, object>)
		{
	    	BuildActivityRecordList( activities );
		}

		// The list holds hourly records first, then daily ones, each group in dictionary order; it
		// is not sorted by date.
		OnHistoryDataFetchComplete(new TrackerHistoryEventArgs(activitiesTransform, TrackingType));
	}


	//Start querying historical data
	void QueryHistoricalData(TrackingTypeEnum type, int numDaysBack = 4)
	{
		// This must run before the hourly request so the two callbacks append to an empty list.
		activitiesTransform.Clear();

		string endTime   = GetEndOfDay(0); //today
		string startTime = GetBeginningOfDay(-NUM_DAYS_OF_HOURLY_DATA); // ten days ago

		// numDaysBack only seeds this map with zero steps and does not change the query range; for
		// a call on day D with numDaysBack 4, keys are local midnights of D-4 through D-1, with
		// today excluded.
		HistoricalActivityData = new SortedDictionary<DateTime, int>();

		for(int i = numDaysBack; i > 0; i--)
		{
			DateTime day = DateTime.Now.AddDays(-i);
			HistoricalActivityData.Add(new DateTime(day.Year,day.Month,day.Day,0,0,0,0), 0);
		}

		//request data
		switch(type)
		{
			case TrackingTypeEnum.step:
				RequestHourlyActivityData(startTime, endTime, "HourlyStepHistoryCallback");
			break;

			default:
			break;
		}
	}


	//Build an Object to hold a date/value pair
	public void BuildActivityRecordList(Dictionary<string, object> activities)
	{
		//Iterate over everything in the response from Google Fit
		foreach(string key in activities.Keys)
        {
			// Entries that are not objects, or that lack Steps, are skipped; each kept record
			// pairs its Start string with its Steps as an int.
			Dictionary<string, object> props = activities[key] as Dictionary<string, object>;

			if(props is Dictionary<string, object>)
			{
				string dateTime = props["Start"] as string;

				if(props.ContainsKey("Steps"))
				{
					var transformedActivity = new Dictionary<string, object> 
					{
						{ "dateTime", dateTime},
						{ "value", Int32.Parse(props["Steps"].ToString()) }	
					};

					activitiesTransform.Add(transformedActivity);
				}
				
			}
        }
	}



	// CALLBACKS


	public delegate void ActivityFetchCallback(List<object> activities = null);

}
