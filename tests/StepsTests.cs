using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// The Test Steps tracker as the player connects it; then the device's reports played by the test:
/// its history (past days from 2 to 11 days ago, 600 steps in each hour from 7:00 to 23:00, so a
/// daily average and goal of 10200 and a floobit of 1020 steps) and today's running total.
/// </summary>
static class Tracker
{
	public const int Goal = 10200, Floobit = 1020;

	public static void Connect()
	{
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.")));
		TrackerTests.Choose("Test Steps");
		Assert.True(Game.RunUntil(() => TrackingServiceController.instance.HasFetchedHistory));
		// Its random polling stops; the test reports the totals from here on.
		TrackingServiceController.TrackingService.StopPolling();
	}

	/// <summary>
	/// The history, with today's steps so far (as the game last heard them) at 7:00.
	/// </summary>
	public static void History()
	{
		List<object> records = new List<object> { Record(DateTime.Today.AddHours(7), UserModel.CurrentUser.TodaysStepTotal) };
		for (int day = 2; day < 12; day++)
		{
			for (int hour = 7; hour < 24; hour++) records.Add(Record(DateTime.Today.AddDays(-day).AddHours(hour), 600));
		}
		Raise("OnHistoryDataFetchComplete", new TrackerHistoryEventArgs(records, TrackingTypeEnum.step));
	}

	/// <summary>
	/// Today's total grows by steps.
	/// </summary>
	public static void Walk(int steps)
	{
		Raise("OnDataFetchComplete", new TrackerEventArgs(UserModel.CurrentUser.TodaysStepTotal + steps, TrackingTypeEnum.step));
	}

	static Dictionary<string, object> Record(DateTime time, int steps)
	{
		return new Dictionary<string, object> { { "dateTime", time.ToString("yyyy-MM-dd HH:mm:ss") }, { "value", steps } };
	}

	static void Raise(string method, EventArgs args)
	{
		typeof(BaseDataController).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(TrackingServiceController.TrackingService, new object[] { args });
	}

	/// <summary>
	/// The device's clock in a time zone where the local hour is hour (minutes as they are).
	/// </summary>
	public static IDisposable LocalHour(int hour)
	{
		Clock clock = new Clock { zone = Environment.GetEnvironmentVariable("TZ") };
		int offset = ((hour - DateTime.UtcNow.Hour) % 24 + 24) % 24;
		offset = offset > 14 ? offset - 24 : offset;
		Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
		TimeZoneInfo.ClearCachedData();
		return clock;
	}

	class Clock : IDisposable
	{
		public string zone;

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("TZ", zone);
			TimeZoneInfo.ClearCachedData();
		}
	}
}

/// <summary>
/// J12, J13: steps into floobits, performance and mood; the step report and the reminders.
/// </summary>
public class StepsTests
{
	[Fact]
	public void StepUpdateSetsFloobitsAndTheMonstersMood()
	{
		using IDisposable clock = Tracker.LocalHour(10);
		Game.Fresh();
		Game.Start();
		// The scene's monster: its avatar points the mood controller at the avatar's animator.
		MonsterMoodController mood = UnityEngine.Object.FindObjectOfType<MonsterMoodController>();
		List<(float floobits, StepCalculator.StepCalculatorEventArgs args)> updates = new List<(float, StepCalculator.StepCalculatorEventArgs)>();
		StepCalculator.StepUpdateEventHandler += (sender, e) => updates.Add((UserModel.CurrentUser.CurrentFloobits, e));

		Tracker.Connect();
		Assert.True(Game.RunUntil(() => mood.animator.GetBool("Greeting"), 5f));
		// Before history: no floobits, the neutral 0.9.
		Assert.Equal((0f, 0.9f), (updates[0].floobits, updates[0].args.OutputPercentage));

		Tracker.History();
		// A streak of three days up to yesterday: new steps earn 30% more.
		PlayerPrefs.SetInt("StreakDays", 3);
		PlayerPrefs.SetString("StreakLastGoalDay", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
		int totalSteps = UserModel.CurrentUser.TotalSteps;
		Tracker.Walk(3600);
		Assert.Equal(totalSteps + 4680, UserModel.CurrentUser.TotalSteps);
		StepCalculator.StepCalculatorEventArgs last = updates.Last().args;
		Assert.Equal(UserModel.CurrentUser.TotalSteps / 1020f, UserModel.CurrentUser.CurrentFloobits, 3);
		// 3600 steps this hour against 600 for 9:00 and the part of 10:00 gone by (600 to 1190).
		Assert.Equal(3600f / (600 + (last.NumberOfMinutes - 60) * 10), last.OutputPercentage, 3);
		Assert.Equal(last.OutputPercentage, mood.animator.GetFloat("Mood"));
		Assert.Equal("ecstatic", Mixpanel.SentEvents.Last(e => e.Key == "monster_mood_changed").Value["mood"]);
	}

	[Fact]
	public void AfterTheGoalPerformanceNeverDropsBelowTodaysShare()
	{
		using IDisposable clock = Tracker.LocalHour(10);
		Game.Fresh();
		Game.Start();
		Tracker.Connect();
		Tracker.Walk(Tracker.Goal - UserModel.CurrentUser.TodaysStepTotal);
		Tracker.History();
		List<StepCalculator.StepCalculatorEventArgs> updates = new List<StepCalculator.StepCalculatorEventArgs>();
		StepCalculator.StepUpdateEventHandler += (sender, e) => updates.Add(e);
		// The goal was walked before 7:00; 300 steps in the last hour is below its average.
		Tracker.Walk(300);

		Assert.Equal(Tracker.Goal, UserModel.CurrentUser.DailyStepGoal);
		StepCalculator.StepCalculatorEventArgs e = updates.Single();
		Assert.True(e.LastNumberOfMinutesPercentage < e.TodayPercentage);
		Assert.Equal((Tracker.Goal + 300f) / Tracker.Goal, e.OutputPercentage, 4);
	}

	[Theory]
	[InlineData(10, 3000, "Great job so far! Keep up the good work and check in to see what {0} has been up to", 0, "22:59")]
	[InlineData(10, 1000, "See how many apples you can find if you and {0} take a slightly longer route", 0, "10:00")]
	[InlineData(10, 2000, "take an extra walk around the block to be sure to hit your daily goal", 0, "07:00")]
	[InlineData(10, 10200, "take an extra walk around the block to be sure to hit your daily goal", 1, "07:00")]
	[InlineData(22, 10150, null, 0, null)]
	public void ReminderIsChosenFromTheHourlyAverages(int hour, int todaysSteps, string message, int days, string time)
	{
		using IDisposable clock = Tracker.LocalHour(hour);
		Game.Fresh();
		Game.Start();
		Tracker.Connect();
		Tracker.History();
		UserModel.CurrentUser.TodaysStepTotal = todaysSteps;

		HMLocalNotification reminder = StepAnalytics.GetNotification();
		Assert.Equal(message == null ? null : string.Format(message, UserModel.CurrentUser.Monster.Name), reminder?.AlertBody);
		Assert.Equal(time == null ? null : DateTime.Today.AddDays(days).Add(TimeSpan.Parse(time)), reminder?.FireDate);
		if (hour == 10 && todaysSteps == 3000)
		{
			Assert.Equal("You wake up around 07:00 AM and normally go to bed around 12:00 AM.\n" +
				"You are on target to exceed your step goal by 600 steps at around 10:59 PM\n" +
				"msg: " + reminder.AlertBody + " sent at 10:59 PM.\nYou'll be within one floobit at 09:18 PM", StepAnalytics.GenerateDataReport());
		}
	}

	[Fact]
	public void StepRemindersAreScheduledAndCancelledThroughTheAndroidService()
	{
		using IDisposable clock = Tracker.LocalHour(10);
		Game.Fresh();
		Game.Start();
		Tracker.Connect();
		Tracker.History();
		UserModel.CurrentUser.TodaysStepTotal = 3000;
		UserModel.CurrentUser.NotificationsEnabled = true;
		StepAnalytics.SetStepNotifications();
		Assert.Empty(ELANManager.Scheduled);

		HMNotificationServices.AllowLocalNotifications();
		StepAnalytics.SetStepNotifications();
		StepAnalytics.SetStepNotifications();
		Assert.Equal(2, ELANManager.Scheduled.Count);
		Assert.Equal(new[] { ELANManager.Scheduled[0].ID }, ELANManager.Cancelled);
		double seconds = (DateTime.Today.AddHours(22).AddMinutes(59) - DateTime.Now).TotalSeconds;
		Assert.InRange(ELANManager.Scheduled[1].delay, seconds - 2, seconds + 1);

		HMLocalNotification reminder = new HMLocalNotification("Walk", DateTime.Now.AddHours(1));
		reminder.Schedule();
		reminder.Cancel();
		Assert.Equal(ELANManager.Scheduled[2].ID, ELANManager.Cancelled.Last());
	}
}
