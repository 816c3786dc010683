/*
 * Turns the hourly step averages from TrackingServiceController, a list indexed by hour of day,
 * and the current user's step total and goal into times of day and a goal forecast. Each method
 * reads the averages again and builds its DateTime on today's date with a list index as the hour,
 * so every index used must be a valid hour from 0 to 23. GetNotification uses the forecast,
 * ExpectedGoalDelta and ExpectedGoalTime, to pick a message and a time. SetStepNotifications
 * schedules what GetNotification picks, and GenerateDataReport puts the same figures into readable
 * text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class StepAnalytics {
    private static string GoodMessage = "Great job so far! Keep up the good work and check in to see what {0} has been up to";
    private static string MediocreMessage = "take an extra walk around the block to be sure to hit your daily goal";
    private static string BadMessage = "See how many apples you can find if you and {0} take a slightly longer route";
    /// <summary>
    /// True once today's total equals or passes the goal, so a user exactly on the goal counts as
    /// done.
    /// </summary>
    public static bool HasUserReachedGoal() {
        return UserModel.CurrentUser.TodaysStepTotal >= UserModel.CurrentUser.DailyStepGoal;
    }

    /// <summary>
    /// Finds the hour from startHour onward with the highest average. It returns midnight when no
    /// average is above zero or when startHour is past the end of the list.
    /// </summary>
    public static DateTime CalculateNextBestWalkTime(int startHour) {
        List<float> averages = TrackingServiceController.instance.HourlyAverages;
        //find the best hour to predict step count
        float currentMax = 0; 
        int bestHour = 0;
        for(int i = startHour; i < averages.Count; i++){
            var avg = averages[i];
            // A strict comparison keeps the earlier hour on ties. With 10:500 and 11:500 the
            // result is 10.
            if(avg > currentMax){
                bestHour = i;
                currentMax = avg;
            }
        }

        return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, bestHour, 0, 0, 0);
    }

    /// <summary>
    /// Runs two backward passes over the hours, and a hit in the second pass overrides the first.
    /// When neither pass finds an hour, the result is 6pm.
    /// </summary>
    public static DateTime CalculateLastBestWalkTime() {
        List<float> averages = TrackingServiceController.instance.HourlyAverages;
        int bestHour = 18;                                      // default to 6pm
        double stddev = StdDev(averages);
        // Takes the latest hour whose average is above the standard deviation of all the hourly
        // averages. It compares against the deviation alone, not the mean plus the deviation.
        for(int i = averages.Count-1; i >= 0; i--) {
            var avg = averages[i];
            if(avg > stddev) {
                bestHour = i;
                break;
            }
        }

        // also find the first hour we search backwards that is zero
        float prevAvg = 0;
        // prevAvg holds the next hour's average, so this finds the latest hour that is higher than
        // the hour before it. With 19:100, 20:400, 21:200, 22:50 and 23:0, it stops at i=19 and
        // picks 20.
        for(int i = averages.Count-1; i >= 0; i--) {
            var avg = averages[i];
            if(avg < prevAvg) {
                bestHour = i + 1;
                break;
            }
            prevAvg = avg;
        }

        return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, bestHour, 0, 0, 0);
    }

    /// <summary>
    /// Returns the first hour from 5 on whose average is above 100, or midnight if there is none.
    /// Hours 0 to 4 are skipped even when they are active.
    /// </summary>
    public static DateTime CalculateWakeUp() {
        List<float> averages = TrackingServiceController.instance.HourlyAverages;
        //get first activity over 100 step average
        int hour = 0;
        for(int i = 0; i < averages.Count; i++){
            var avg = averages[i];
            if(avg > 100 && i > 4){
                hour = i;
                break;
            }
        }
        return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, 0, 0, 0);
    }

    /// <summary>
    /// An empty list gives DateTime.MinValue, so the formatted time is midnight.
    /// </summary>
    public static DateTime CalculateBedTime() {
        List<float> averages = TrackingServiceController.instance.HourlyAverages;
        if (averages.Count == 0){
            return DateTime.MinValue;
        }
        int hour = 0;

        // If the last hour is still above 100, bed time is the first hour of the day below 100.
        // Otherwise it is the hour after the latest hour above 100, so 21:150 followed by 22:80
        // gives 22. Midnight is the result when neither search finds an hour.
        if (averages[averages.Count - 1] > 100) {
            for(int i = 0; i < averages.Count; i++){
                var avg = averages[i];
                if(avg < 100){
                    hour = i;
                    break;
                }
            }
        } else {
            for(int i = averages.Count-1; i >= 0; i--){
                var avg = averages[i];
                if(avg > 100){
                    hour = i + 1;
                    break;
                }
            }
        }

        return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, 0, 0, 0);
    }

    /// <summary>
    /// Adds the averages of the hours after the current one to today's total and subtracts the
    /// goal; the rest of the current hour is not counted. Example: a total of 6000, later averages
    /// summing to 3500 and a goal of 10000 give -500.
    /// </summary>
    public static int ExpectedGoalDelta() {
        List<float> averages = TrackingServiceController.instance.HourlyAverages;
        float expectedSteps = UserModel.CurrentUser.TodaysStepTotal;
        for(int i = DateTime.Now.Hour + 1; i < averages.Count; i++){
            // tally up the rest of the expected steps for the day
            float avg = averages[i];
            expectedSteps += avg;
        }

        return Mathf.RoundToInt(expectedSteps) - UserModel.CurrentUser.DailyStepGoal;
    }

    /// <summary>
    /// goalDelta shifts the target up or down. The method returns today's date at the hour and
    /// minute when the accumulated averages first reach the target, or DateTime.MinValue if they
    /// never do.
    /// </summary>
    public static DateTime ExpectedGoalTime(int goalDelta = 0) {
        List<float> averages = TrackingServiceController.instance.HourlyAverages;
        // calculate time to goal by accumulating average steps
        float cumulativeGoal = UserModel.CurrentUser.TodaysStepTotal;
        int goalNum = UserModel.CurrentUser.DailyStepGoal + goalDelta;
        // When the target is already met, the scan starts at hour 0 and the first pass through the
        // loop reaches it, so the result falls within the midnight hour.
        int startHour = goalNum > cumulativeGoal ? DateTime.Now.Hour + 1 : 0;
        int goalTime = -1;
        int goalMinute = 0;
        for(int i = startHour; i < averages.Count; i++){
            float avg = averages[i];
            cumulativeGoal += avg;
            float remaining = cumulativeGoal - goalNum;
            if(remaining >= 0){
                // Minute is how far into the hour the goal falls: the steps over at the hour's end,
                // counted back from it. With avg 600 and 150 steps over, it is 45; kept within 0 to
                // 59 to stay a valid minute.
                goalMinute = avg > 0 ? Mathf.Clamp(60 - Mathf.RoundToInt((remaining / avg) * 60f), 0, 59) : 0;
                goalTime = i;
                break;
            }
        }

        if(goalTime != -1) {
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, goalTime, goalMinute, 0, 0);  
        } else {
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// A negative delta reads as a miss by its absolute size, and the goal time appears only for a
    /// forecast hit. The last line uses ExpectedGoalTime with the goal lowered by one floobit
    /// scale; when the scale is 0, that target is the goal itself.
    /// </summary>
    public static string GenerateDataReport() {
        int goalDelta = ExpectedGoalDelta();
        HMLocalNotification notification = GetNotification();
        // Stays empty when GetNotification returns null.
        string alertString = notification != null ? string.Format("msg: {0} sent at {1}", notification.AlertBody, notification.FireDate.ToString("hh:mm tt")) : string.Empty;
        return string.Format (
            "You wake up around {0} and normally go to bed around {1}.\nYou are on target to {2} your step goal by {3} steps{4}\n{5}.\n{6}", 
            CalculateWakeUp().ToString("hh:mm tt"), 
            CalculateBedTime().ToString("hh:mm tt"),
            goalDelta >= 0? "exceed" : "miss", 
            Math.Abs(goalDelta),
            goalDelta >= 0? " at around " + ExpectedGoalTime().ToString("hh:mm tt") : string.Empty,
            alertString,
            HasUserReachedGoal() ? "You've reached your goal" : "You'll be within one floobit at " + ExpectedGoalTime(-(int)StepCalculator.instance.GetFloobitScale()).ToString("hh:mm tt"));
    }

    /// <summary>
    /// If the goal is met, the notification is for tomorrow at the best hour from 5am on. Otherwise
    /// the forecast delta chooses the case. At 500 or more over, the notification is at the goal
    /// time. More than 1000 short gives today's best remaining hour. Anything between gives
    /// CalculateLastBestWalkTime.
    /// </summary>
    public static HMLocalNotification GetNotification() {
        if (HasUserReachedGoal()) {                      //user met goal
            DateTime next = CalculateNextBestWalkTime(5);
            next = next.AddDays(1);
            HMLocalNotification notification = new HMLocalNotification(MediocreMessage,next);
            return notification;
        } else {
            int goalDelta = ExpectedGoalDelta();
        
            if(goalDelta >= 500) {                      //expected to go over
                DateTime time = ExpectedGoalTime();
                // A goal time in the 11pm hour sends nothing and leaves the method with null.
                if(time.Hour < 23) {
                    HMLocalNotification notification = new HMLocalNotification(
                            string.Format(GoodMessage,  UserModel.CurrentUser.Monster.Name), 
                            time);
                    return notification;
                }   
            } else if(goalDelta < -1000) {                                      //that is bad 
                DateTime best = CalculateNextBestWalkTime(DateTime.Now.Hour);
                HMLocalNotification notification = new HMLocalNotification(
                    string.Format(BadMessage,UserModel.CurrentUser.Monster.Name),
                    best);
                return notification;
            } else {                                                            //not goal but is not super bad
                DateTime best = CalculateLastBestWalkTime();
                HMLocalNotification notification = new HMLocalNotification(
                    MediocreMessage, 
                    best);
                return notification;
            }
        }
        // Reached only in the case of 500 or more over with a goal hour of 23.
        return null;
    }

    public static void SetStepNotifications() {
        // Clears every pending local notification first, then schedules at most the one from
        // GetNotification.
        if (UserModel.CurrentUser.NotificationsEnabled && HMNotificationServices.AreLocalNotificationsAllowed()) {
            HMNotificationServices.CancelAllLocalNotifications();

            //schedule the next one
            HMLocalNotification notification = GetNotification();
            if(notification != null)
                HMNotificationServices.ScheduleLocalNotification(notification);
        }
    }

    // Method to calculate the std deviation for enumerable with given signature
    public static double StdDev(IEnumerable<float> values) {
        double ret = 0;
        int count = values.Count();
        if (count > 1){
            //Compute the Average      
            double avg = values.Average();

            //Perform the Sum of (value-avg)_2_2      
            double sum = values.Sum((d) => {
                return (d - avg) * (d - avg);
            });
            
            //Put it all together      
            ret = Math.Sqrt(sum / count);
        }        

        return ret;
    }

}
