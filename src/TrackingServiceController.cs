using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Owns the step tracker the player picked: registers it as TrackingService, logs it in, fetches
/// its history, polls it and turns what it reports into the per-hour figures StepCalculator and
/// StepAnalytics read. The pick is kept in PlayerPrefs and logged in again on the next start.
/// </summary>
public class TrackingServiceController : SA_Singleton<TrackingServiceController>
{
	const string SERVICE_KEY = "TrackingServiceName";
	/// <summary>
	/// Seconds between polls of today's total.
	/// </summary>
	const int PollingInterval = 5;

	#region Events
	/// <summary>
	/// Raised once a picked service has logged in, and again after a failed login is followed by a
	/// good one; listeners hook the service's DataFetchComplete here.
	/// </summary>
	public static event Action OnDataTrackingServiceRegistered;
	public static event Action<TrackerFailureArgs> OnTrackerLoginFailed;
	/// <summary>
	/// Raised on every login the service reports.
	/// </summary>
	public static event Action OnTrackerLoginSuccess;
	/// <summary>
	/// Steps gained since the last fetched total.
	/// </summary>
	public static event Action<int> OnIncrementalUpdateProcessed;
	public static event Action OnDataHistoricalDataProcessed;
	#endregion

	public static BaseDataController TrackingService { get; private set; }

	/// <summary>
	/// Average steps per hour of the day over the past days of history (index = hour, 24 entries);
	/// null until history has been processed.
	/// </summary>
	public List<float> HourlyAverages { get; private set; }
	public bool HasFetchedHistory { get; private set; }
	/// <summary>
	/// Steps per hour, keyed by the hour's start in local time.
	/// </summary>
	public Dictionary<DateTime, int> HourlyActivity { get; private set; } = new Dictionary<DateTime, int>();
	/// <summary>
	/// Days of history fetched in 15-minute buckets before the older days come as daily totals.
	/// </summary>
	public int WeekGraphDisplayCutoff { get { return 7; } }

	string serviceName;
	bool loggedIn;
	int todaysTotal;
	DateTime todaysDate;

	/// <summary>
	/// Called by the start. Listens for the player's pick; the saved service comes back once the
	/// start has loaded the user and the device is online, since the web trackers' logins fail
	/// (and drop their tokens) offline.
	/// </summary>
	public void Initialize()
	{
		UIEvents.instance.DataTrackingButtonClicked += (sender, args) => RegisterService(args.DataServiceName);
		StartCoroutine(RestoreSavedService());
	}

	IEnumerator RestoreSavedService()
	{
		yield return new WaitUntil(() => NetworkMonitor.ConnectionAvailable);
		if (PlayerPrefs.HasKey(SERVICE_KEY))
		{
			RegisterService(PlayerPrefs.GetString(SERVICE_KEY));
		}
	}

	public float GetDailyStepGoal()
	{
		return UserModel.CurrentUser.DailyStepGoal;
	}

	#region Service life
	/// <summary>
	/// Names the registry has no connector for (e.g. "Health App") are logged and leave the current
	/// service alone.
	/// </summary>
	void RegisterService(string name)
	{
		BaseDataController service = DataControllerRegistry.GetTrackingService(name);
		if (service == null)
		{
			Debug.LogWarning("No tracking service for " + name + " on " + Application.platform);
			return;
		}
		if (TrackingService != null)
		{
			TrackingService.StopPolling();
			TrackingService.LoginComplete -= LoginComplete;
			TrackingService.LoginFailed -= LoginFailed;
			TrackingService.HistoryDataFetchComplete -= ProcessHistory;
			TrackingService.DataFetchComplete -= ProcessIncrementalData;
		}
		serviceName = name;
		loggedIn = false;
		TrackingService = service;
		service.LoginComplete += LoginComplete;
		service.LoginFailed += LoginFailed;
		service.HistoryDataFetchComplete += ProcessHistory;
		service.Login();
	}

	/// <summary>
	/// Services may report a login more than once (a stored token, then its refresh); only the
	/// first one after a pick or a failure starts history and polling.
	/// </summary>
	void LoginComplete(object sender, EventArgs e)
	{
		if (!loggedIn)
		{
			loggedIn = true;
			PlayerPrefs.SetString(SERVICE_KEY, serviceName);
			if (OnDataTrackingServiceRegistered != null)
			{
				OnDataTrackingServiceRegistered();
			}
			// Hooked after the listeners above, so JourneyController has taken a total before
			// StepCalculator hears of it.
			TrackingService.DataFetchComplete -= ProcessIncrementalData;
			TrackingService.DataFetchComplete += ProcessIncrementalData;
			TrackingService.QueryForHistoricalTrackingData(TrackingTypeEnum.step, StepCalculator.DaysToRecordForAverage);
			TrackingService.StartPollingForTrackingData(TrackingTypeEnum.step, PollingInterval);
		}
		if (OnTrackerLoginSuccess != null)
		{
			OnTrackerLoginSuccess();
		}
	}

	void LoginFailed(object sender, TrackerFailureArgs args)
	{
		Debug.LogWarning("Tracker login failed: " + args.ErrorCode + " " + args.ErrorMessage);
		if (loggedIn)
		{
			loggedIn = false;
			TrackingService.StopPolling();
		}
		if (OnTrackerLoginFailed != null)
		{
			OnTrackerLoginFailed(args);
		}
	}
	#endregion

	#region Processing
	/// <summary>
	/// Puts the steps gained since the last total into the current hour.
	/// </summary>
	void ProcessIncrementalData(object sender, TrackerEventArgs e)
	{
		if (todaysDate != DateTime.Today)
		{
			todaysDate = DateTime.Today;
			todaysTotal = 0;
		}
		int steps = Mathf.Max(0, e.TotalStepsForToday - todaysTotal);
		todaysTotal = e.TotalStepsForToday;
		AddSteps(HourlyActivity, DateTime.Today.AddHours(DateTime.Now.Hour), steps);
		if (OnIncrementalUpdateProcessed != null)
		{
			OnIncrementalUpdateProcessed(steps);
		}
	}

	/// <summary>
	/// Records are { "dateTime", "value" }. A dateTime without a time of day is a daily total; the
	/// others are counted in their hour. Fills HourlyActivity and HourlyAverages and the user's
	/// historical (all past days) and current (past week) daily averages and daily goal.
	/// </summary>
	void ProcessHistory(object sender, TrackerHistoryEventArgs e)
	{
		Dictionary<DateTime, int> hours = new Dictionary<DateTime, int>();
		Dictionary<DateTime, int> days = new Dictionary<DateTime, int>();
		foreach (object record in e.TrackedData)
		{
			Dictionary<string, object> entry = record as Dictionary<string, object>;
			DateTime time;
			if (entry == null || !entry.ContainsKey("value") || !entry.ContainsKey("dateTime") || !DateTime.TryParse(entry["dateTime"] as string, out time))
			{
				continue;
			}
			int value = Convert.ToInt32(entry["value"]);
			AddSteps(days, time.Date, value);
			if ((entry["dateTime"] as string).Contains(":"))
			{
				AddSteps(hours, time.Date.AddHours(time.Hour), value);
			}
		}

		List<DateTime> hourlyDays = hours.Keys.Select(hour => hour.Date).Where(day => day < DateTime.Today).Distinct().ToList();
		HourlyAverages = new List<float>();
		for (int hour = 0; hour < 24; hour++)
		{
			int sum = hourlyDays.Sum(day => hours.ContainsKey(day.AddHours(hour)) ? hours[day.AddHours(hour)] : 0);
			HourlyAverages.Add(hourlyDays.Count > 0 ? (float)sum / hourlyDays.Count : 0f);
		}
		HourlyActivity = hours;

		List<int> pastDays = days.Where(day => day.Key < DateTime.Today).OrderByDescending(day => day.Key).Select(day => day.Value).ToList();
		if (pastDays.Count > 0)
		{
			UserModel.CurrentUser.HistoricalStepAverage = (float)pastDays.Average();
			UserModel.CurrentUser.CurrentStepAverage = (float)pastDays.Take(WeekGraphDisplayCutoff).Average();
			// The daily goal is the player's own daily average, at least StepCalculator.BaseLineSteps.
			UserModel.CurrentUser.DailyStepGoal = Mathf.RoundToInt(Mathf.Max(UserModel.CurrentUser.HistoricalStepAverage, StepCalculator.BaseLineSteps));
		}

		todaysDate = DateTime.Today;
		todaysTotal = days.ContainsKey(todaysDate) ? days[todaysDate] : 0;
		HasFetchedHistory = true;
		if (OnDataHistoricalDataProcessed != null)
		{
			OnDataHistoricalDataProcessed();
		}
	}

	static void AddSteps(Dictionary<DateTime, int> totals, DateTime key, int steps)
	{
		totals[key] = (totals.ContainsKey(key) ? totals[key] : 0) + steps;
	}
	#endregion
}
