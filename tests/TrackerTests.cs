/*
 * Checks the step-tracker menu and the tracking services. Each test signs in with StartLoggedIn,
 * opens the menu through UIEvents and sets a service row's toggle with Choose or Pick. It then
 * plays the Android plugin's side by sending messages to the TrackingPluginListener object, and
 * reads what the game asked of the plugin from AndroidJavaObject.Calls, filtered by method and
 * callback name. Buckets and Hour build the JSON record strings carried by the plugin callbacks,
 * with times relative to today's local midnight. Choose and StartLoggedIn are internal so the
 * Tracker helper can reuse them.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J6, J7: the tracker menu, the Test Steps tracker, the history processing and a failed login.
/// </summary>
public class TrackerTests
{
	internal static void StartLoggedIn(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
	{
		Game.Fresh();
		// The platform is set after the reset but before Start, so start-up already sees it.
		Application.platform = platform;
		Game.Start();
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.")));
	}

	/// <summary>The step meter button opens the menu; its rows are the copies of the service button.</summary>
	static HealthServiceToggle[] OpenMenu()
	{
		UIEvents.instance.OnStepTrackerButtonClicked();
		// The true argument includes inactive rows, so every copy of the service button is
		// returned.
		return Object.FindObjectOfType<ServiceSelectorPopup>().GetComponentsInChildren<HealthServiceToggle>(true);
	}

	internal static WidgetVisibility Choose(string service)
	{
		OpenMenu();
		return Pick(service);
	}

	/// <summary>Taps the open menu's row of the service.</summary>
	internal static WidgetVisibility Pick(string service)
	{
		// First throws when no row carries the service's name, which fails the test. Turning the
		// toggle on is what chooses the service.
		Object.FindObjectOfType<ServiceSelectorPopup>().GetComponentsInChildren<HealthServiceToggle>(true).First(row => row.Name.text == service).ServiceToggle.isOn = true;
		return Object.FindObjectOfType<ServiceSelectorPopup>().GetComponent<WidgetVisibility>();
	}

	/// <summary>The Android plugin calls back by UnitySendMessage to the listener object.</summary>
	static void Device(string method, string data)
	{
		GameObject.Find("TrackingPluginListener").SendMessage(method, data);
	}

	static AndroidCall[] Calls(string method, string callback)
	{
		// The list is read under its lock, and a call matches only when its last argument is the
		// named callback.
		lock (AndroidJavaObject.Calls) return AndroidJavaObject.Calls.Where(c => c.method == method && (string)c.args.Last() == callback).ToArray();
	}

	/// <summary>Google Fit's records: { "n": { "Start", "Steps" } }.</summary>
	static string Buckets(params (string start, int steps)[] buckets)
	{
		// Buckets(("t0", 300), ("t1", 600)) gives
		// {"0":{"Start":"t0","Steps":"300"},"1":{"Start":"t1","Steps":"600"}}. The keys are the
		// indexes, and the step counts are sent as strings.
		return "{" + string.Join(",", buckets.Select((b, i) => "\"" + i + "\":{\"Start\":\"" + b.start + "\",\"Steps\":\"" + b.steps + "\"}")) + "}";
	}

	/// <summary>
	/// Hour(-1, 9) is yesterday at 09:00 local time, written without a time zone.
	/// </summary>
	static string Hour(int day, int hour) => DateTime.Today.AddDays(day).AddHours(hour).ToString("yyyy-MM-ddTHH:mm:ss");

	[Fact]
	public void TheMenuClosesOnItsDismissButtonAndTestStepsChosenInItBringsStepsAndStaysChosen()
	{
		StartLoggedIn();
		OpenMenu();
		WidgetVisibility menu = Object.FindObjectOfType<ServiceSelectorPopup>().GetComponent<WidgetVisibility>();
		Game.Tap(menu.DismissButton);
		Assert.False(menu.Showing);
		// Showing turns false at once, but the object itself is deactivated only later, within a
		// limit of 1.
		Assert.True(Game.RunUntil(() => !menu.gameObject.activeSelf, 1));
		Choose("Test Steps");
		Assert.True(Game.RunUntil(() => TrackingServiceController.instance.HasFetchedHistory && UserModel.CurrentUser.TotalSteps > 0, 20));
		Assert.IsType<TestApiController>(TrackingServiceController.TrackingService);
		Assert.False(menu.Showing);
		Assert.True(UserModel.CurrentUser.TodaysStepTotal > 0);
		Assert.True(UserModel.CurrentUser.CurrentFloobits > 0);
		Assert.NotEmpty(TestApiModel.Load().Activites);

		// Past the tutorial's start, whose first run wipes PlayerPrefs.
		UserModel.CurrentUser.TutorialCheckpoint = 4;
		Game.Restart();
		// After the restart, the service chosen before is in use again without being picked from
		// the menu.
		Assert.True(Game.RunUntil(() => TrackingServiceController.TrackingService is TestApiController));
	}

	[Theory]
	[InlineData(RuntimePlatform.LinuxPlayer, true, "", "Test Steps,Fitbit,Jawbone")]
	[InlineData(RuntimePlatform.Android, true, "Google Fit", "Test Steps,Fitbit,Jawbone,LifeLog")]
	[InlineData(RuntimePlatform.IPhonePlayer, false, "Health App", "Fitbit,Jawbone")]
	public void MenuListsThePlatformsServicesWithTheDefaultInItsOwnGroup(RuntimePlatform platform, bool debugBuild, string defaults, string others)
	{
		Game.Fresh();
		// The debug flag and the platform are both set before Start, since the menu's rows depend
		// on them.
		Debug.isDebugBuild = debugBuild;
		Application.platform = platform;
		Game.Start();
		HealthServiceToggle[] rows = OpenMenu();
		ServiceSelectorPopup popup = Object.FindObjectOfType<ServiceSelectorPopup>();
		Assert.Equal(defaults, string.Join(",", rows.Where(r => r.ServiceToggle.group == popup.DefaultToggleGroup).Select(r => r.Name.text)));
		Assert.Equal(others, string.Join(",", rows.Where(r => r.ServiceToggle.group == popup.AdvancedToggleGroup).Select(r => r.Name.text)));
	}

	[Fact]
	public void HistoryGivesHourlyAveragesOverPastDaysAndDailyAverages()
	{
		StartLoggedIn(RuntimePlatform.Android);
		Choose("Google Fit");
		Device("LoginComplete", null);
		Assert.True(Game.RunUntil(() => Calls("QueryFitnessDataHourly", "HourlyStepHistoryCallback").Any()));
		// Past hours are averaged over the three past days, and today is left out. Hour 9 gives
		// (300 + 600) / 3 = 300, hour 10 gives 900 / 3 = 300 and hour 14 gives 600 / 3 = 200,
		// while today's 50 steps at midnight leave hour 0 at 0.
		Device("HourlyStepHistoryCallback", Buckets((Hour(-1, 9), 300), (Hour(-1, 14), 600), (Hour(-2, 9), 600), (Hour(-3, 10), 900), (Hour(0, 0), 50)));
		Assert.True(Game.RunUntil(() => Calls("QueryFitnessDataDaily", "DailyStepHistoryCallback").Any()));
		// History counts as fetched only after the daily callback, and it is set as soon as that
		// message is sent, with no frames between.
		Assert.False(TrackingServiceController.instance.HasFetchedHistory);
		string Day(int day) => DateTime.Today.AddDays(day).ToString("yyyy-MM-dd");
		Device("DailyStepHistoryCallback", Buckets((Day(-11), 900), (Day(-12), 900), (Day(-13), 900), (Day(-14), 900), (Day(-15), 1800)));

		Assert.True(TrackingServiceController.instance.HasFetchedHistory);
		float[] averages = TrackingServiceController.instance.HourlyAverages.ToArray();
		Assert.Equal(24, averages.Length);
		Assert.Equal(new[] { 0f, 300f, 300f, 0f, 200f }, new[] { averages[0], averages[9], averages[10], averages[11], averages[14] });
		// The hourly days sum to 900 + 600 + 900 = 2400 and the daily records to 5400, giving 7800
		// over 8 days. The current average, 6000 over 7, is the same set without the 1800-step day
		// fifteen days ago.
		Assert.Equal(7800f / 8, UserModel.CurrentUser.HistoricalStepAverage, 2);
		Assert.Equal(6000f / 7, UserModel.CurrentUser.CurrentStepAverage, 2);
	}

	[Fact]
	public void LoginFailureStopsPollingAndStepsNoLongerReachTheUser()
	{
		StartLoggedIn(RuntimePlatform.Android);
		TrackerFailureArgs failure = null;
		TrackingServiceController.OnTrackerLoginFailed += args => failure = args;
		Choose("Google Fit");
		Device("LoginComplete", null);
		Assert.True(Game.RunUntil(() => Calls("QueryFitnessDataHourly", "StepsTodayCallback").Any()));
		Assert.Single(Calls("RequestGoogleFit", "TrackingPluginListener"));
		Device("StepsTodayCallback", Buckets((Hour(0, 0), 200), (Hour(0, 1), 300)));
		// Today's total is the sum of the buckets: 200 + 300 = 500.
		Assert.Equal(500, UserModel.CurrentUser.TodaysStepTotal);

		Device("LoginFailed", "Fit access revoked");
		Assert.Equal("Fit access revoked", failure.ErrorMessage);
		int polls = Calls("QueryFitnessDataHourly", "StepsTodayCallback").Length;
		Game.RunUntil(() => false, 15);
		// The poll count stays the same over 15 of waiting, and a late callback with 900 steps
		// leaves the total at 500.
		Assert.Equal(polls, Calls("QueryFitnessDataHourly", "StepsTodayCallback").Length);
		Device("StepsTodayCallback", Buckets((Hour(0, 0), 900)));
		Assert.Equal(500, UserModel.CurrentUser.TodaysStepTotal);
	}

	[Fact]
	public void GoogleFitAsksForTodaysStepsInUtcOnlyOnceTheDeviceSignsIn()
	{
		using IDisposable clock = Tracker.LocalHour((DateTime.UtcNow.Hour + 3) % 24);
		StartLoggedIn(RuntimePlatform.Android);
		Choose("Google Fit");
		Assert.True(Game.RunUntil(() => Calls("RequestGoogleFit", "TrackingPluginListener").Any()));
		// The player cancels the device's sign-in: nothing is asked of it.
		Device("LoginFailed", "Cancelled");
		Game.RunUntil(() => false, 6);
		// After the cancelled sign-in, no fitness query of either kind has been made.
		Assert.DoesNotContain(AndroidJavaObject.Calls.ToArray(), c => c.method.StartsWith("QueryFitnessData"));

		// Connect asks again and the device signs in; today runs from the local midnight, in UTC.
		Game.Tap(Object.FindObjectOfType<LifeLogButtonScript>().ConnectButton);
		Device("LoginComplete", null);
		Assert.True(Game.RunUntil(() => Calls("QueryFitnessDataHourly", "StepsTodayCallback").Any()));
		DateTime[] range = Calls("QueryFitnessDataHourly", "StepsTodayCallback")[0].args.Take(2)
			.Select(t => DateTime.Parse((string)t, null, System.Globalization.DateTimeStyles.AdjustToUniversal)).ToArray();
		// The range starts at local midnight in UTC. With the +3 offset, that is 21:00 UTC on the
		// previous day, and it ends within the last ten seconds.
		Assert.Equal(DateTime.Today.ToUniversalTime(), range[0]);
		Assert.InRange(range[1], DateTime.UtcNow.AddSeconds(-10), DateTime.UtcNow);
	}

	[Fact]
	public void ServicesWithoutAControllerHereAreRefused()
	{
		StartLoggedIn(RuntimePlatform.IPhonePlayer);
		TrackerFailureArgs failure = null;
		TrackingServiceController.OnTrackerLoginFailed += args => failure = args;
		// The Health App row shows the prompt; tapping it asks for the Health App.
		Choose("Health App");
		HealthKitPromptScript prompt = Object.FindObjectOfType<HealthKitPromptScript>();
		Assert.True(prompt.IsVisible());
		Game.Tap(prompt.GetComponent<UnityEngine.UI.Button>());
		Assert.True(Game.Logged("No tracking service for Health App"));
		// The prompt is hidden again after the refusal, and no tracking service is set.
		Assert.False(prompt.IsVisible());
		Assert.Null(TrackingServiceController.TrackingService);

		// Asking for Google Fit on an iPhone reports the failure through the login-failed event,
		// which carries the platform message.
		UIEvents.instance.OnDataTrackingButtonClicked(new DataTrackingArgs { DataServiceName = "Google Fit" });
		Assert.Equal("Not Android", failure.ErrorMessage);
	}
}
