using System;
using UnityEngine;

/// <summary>
/// Rewards a streak of days on which the daily step goal was reached: new steps earn 10% more per
/// streak day before today, up to 50%. Missing a whole day ends the streak. Kept in PlayerPrefs.
/// </summary>
public static class StreakController
{
	const string STREAK_DAYS_KEY = "StreakDays";
	const string LAST_GOAL_DAY_KEY = "StreakLastGoalDay";
	const float BonusPerDay = 0.1f;
	const int MaxBonusDays = 5;

	/// <summary>
	/// Call after today's total has been updated; returns stepDelta with the bonus added.
	/// Example: a streak of 3 days before today turns 100 new steps into 130.
	/// </summary>
	public static int ApplyStreakBonus(int stepDelta)
	{
		string today = DateTime.Today.ToString("yyyy-MM-dd");
		string lastGoalDay = PlayerPrefs.GetString(LAST_GOAL_DAY_KEY, string.Empty);
		int streak = PlayerPrefs.GetInt(STREAK_DAYS_KEY, 0);

		if (lastGoalDay != today && lastGoalDay != DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"))
		{
			streak = 0;
		}
		int daysBeforeToday = lastGoalDay == today ? streak - 1 : streak;

		// Today joins the streak the first time its total passes the goal, counted as JourneyController
		// counts it for the streak dialog.
		UserModel user = UserModel.CurrentUser;
		if (lastGoalDay != today && user.DailyStepGoal > 1000 && user.TodaysStepTotal > user.DailyStepGoal)
		{
			streak++;
			PlayerPrefs.SetString(LAST_GOAL_DAY_KEY, today);
		}
		PlayerPrefs.SetInt(STREAK_DAYS_KEY, streak);

		return stepDelta + Mathf.RoundToInt(stepDelta * BonusPerDay * Mathf.Min(daysBeforeToday, MaxBonusDays));
	}
}
