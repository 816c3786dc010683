using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// StepCalculator.cs
/// Calculates performance the percentage that monster should be performing at.
///  <para> 
///  Factors that come into this calculation:
///  1. Percentage of goal reached for the day (sum up all steps for the day and divide by user's daily goal) 
///  2. Percentage of goal reached for the last hour plus the current minutes (average step activity for each hour, sum that value. Then, sum the activities for that time frame and divide by that.
/// </para>
/// </summary>
/// \ingroup m\_controllers
public class StepCalculator : SA_Singleton<StepCalculator>
{
    #region Nested type: StepCalculatorEventArgs

    /// <summary>
    /// Snapshot of one performance calculation, passed to StepUpdateEventHandler listeners.
    /// </summary>
    public class StepCalculatorEventArgs : EventArgs
    {
        public float StepsToday;
        public float GoalStepsToday;
        public float TodayPercentage;
        public float NumberOfMinutes;
        public float StepsLastNumberOfMinutes;
        public float AvgStepsLastNumberOfMinutes;
        public float LastNumberOfMinutesPercentage;
        public float OutputPercentage;

        public StepCalculatorEventArgs(float stepsToday, float goalStepsToday, float todayPercentage, float numberOfMinutes, float stepsLastNumberOfMinutes, float avgStepsLastNumberOfMinutes, float lastNumberOfMinutesPercentage, float outputPercentage) {
            StepsToday = stepsToday;
            GoalStepsToday = goalStepsToday;
            TodayPercentage = todayPercentage;
            NumberOfMinutes = numberOfMinutes;
            StepsLastNumberOfMinutes = stepsLastNumberOfMinutes;
            AvgStepsLastNumberOfMinutes = avgStepsLastNumberOfMinutes;
            LastNumberOfMinutesPercentage = lastNumberOfMinutesPercentage;
            OutputPercentage = outputPercentage;
        }
    }

    #endregion

    /// <summary>
    /// Used as the performance value until history has been fetched.
    /// </summary>
    private const float neutralPerformancePercentage = .9f;

    private static float StepsPerformancePercentage;

    [SerializeField]
    public static int       DaysToRecordForAverage  = 20;        // Days to take into account/average that user is going to want to average out for

    [SerializeField]
    public static float     BaseLineSteps           = 3000;

    [SerializeField]
    public static float     MinAverage              = 1000;

    /// <summary>
    /// One floobit equals a tenth of the historical daily average, with that average floored at
    /// MinAverage.
    /// </summary>
    private const float FloobitMultiplier    = 0.1f;

    private int NumberOfMinutes = 120;

    public static event EventHandler<StepCalculatorEventArgs> StepUpdateEventHandler;

    /// <summary>
    /// Both subscriptions are added on each call, so repeated calls cause repeated handling.
    /// </summary>
    public void Initialize() {
        SA_Singleton<LootDropController>.instance.Initialize();

        // Start Controller Registers
        TrackingServiceController.OnDataTrackingServiceRegistered += RegisterDataTracker;
        LoginController.OnUserReady += UserReady;
    }

    public void UserReady() {
        // if user already logged in, monster must be ready
        if (TrackingServiceController.TrackingService != null)
            RegisterDataTracker();
    }

    /// \ingroup stepcounter_delegate_handlers
    /// <summary>
    /// handler for tracking service controller onDataTrackingServiceRegistered delegate. Register yourself to hear incremental step counts
    /// </summary>
    private void RegisterDataTracker() {


        // Adds new event handlers on every registration; calling this twice doubles recalculation.
        if (UserModel.CurrentUser.CurrentStepAverage > 0)
            GetCalculatedStepPerformancePercentage();


        // Register for receiving updates when new steps are received
        TrackingServiceController.OnIncrementalUpdateProcessed      += this.OnStepCountUpdate;
        TrackingServiceController.OnDataHistoricalDataProcessed     += this.OnHistoricalStepUpdate;
    }


    private void OnStepCountUpdate(int steps) {
        if (steps > 0)
            GetCalculatedStepPerformancePercentage();
    }

    private void OnHistoricalStepUpdate() {
        // Note: When Historical data is updated, we'll want to recalculate the step percentage off of this new information
        GetCalculatedStepPerformancePercentage();
    }

    public float GetAverageHourlySteps(int hour) {
        if (!TrackingServiceController.instance.HasFetchedHistory || TrackingServiceController.instance.HourlyAverages == null) {
            Debug.LogWarning("Attempting to calc avg steps when Historical Data is null!");
            return 0;
        }

        return TrackingServiceController.instance.HourlyAverages[hour];
    }

    /// <summary>
    /// Sums the recorded steps for the current hour and the one before it, keyed by hour start.
    /// </summary>
    private int GetStepsWithinLastHourPlus() {
        DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0, 0);
        int addup = TrackingServiceController.instance.HourlyActivity.ContainsKey(now) ? TrackingServiceController.instance.HourlyActivity[now] : 0;
        now = now.AddHours(-1);
        addup += TrackingServiceController.instance.HourlyActivity.ContainsKey(now) ? TrackingServiceController.instance.HourlyActivity[now] : 0;
        return addup;
    }

    /// <summary>
    /// Calculates the step performance percentage
    /// </summary>
    public void GetCalculatedStepPerformancePercentage() {
 

        // #1 - STEPS TODAY
        float stepsToday = UserModel.CurrentUser.TodaysStepTotal;   

        // Goal = currentGoal
        float goalStepsToday = TrackingServiceController.instance.GetDailyStepGoal();
        float todayPercentage = 0;

        if (goalStepsToday > 0)
            todayPercentage = stepsToday / goalStepsToday;



        // #2 - STEPS WITHIN THE LAST HOUR PLUS
        float stepsLastNumberOfMinutes = GetStepsWithinLastHourPlus();

        // The expected value covers the previous full hour plus the elapsed fraction of the
        // current one. At 10:30 it is half the 10:00 average plus the 9:00
        // average.
        float avgStepsLastNumberOfMinutes = GetAverageHourlySteps(DateTime.Now.Hour); 

        float remainingMinute = ((float)DateTime.Now.Minute/60)*avgStepsLastNumberOfMinutes;

        avgStepsLastNumberOfMinutes =  remainingMinute + GetAverageHourlySteps(DateTime.Now.AddHours(-1).Hour);

        float lastNumberOfMinutesPercentage = 0;



        // Length in minutes of the window compared above: the previous hour plus minutes into this
        // one.
        NumberOfMinutes = 60 + DateTime.Now.Minute;

        if(avgStepsLastNumberOfMinutes > 0) {
            lastNumberOfMinutesPercentage = (stepsLastNumberOfMinutes / avgStepsLastNumberOfMinutes);
        }

        StepsPerformancePercentage = lastNumberOfMinutesPercentage;


        if (!TrackingServiceController.instance.HasFetchedHistory) {
            //Note: If Historical data hasn't yet been fetched, then we hard cap this at the neutral performance percentage
            StepsPerformancePercentage = neutralPerformancePercentage;
        } else {
 
  
            //Note: If goal was reached AND percentage of steps within the last time frame is low, THEN set steps within the last time frame to match today's percentage. This way monster never becomes worse once finished with the day!
            if (stepsToday >= goalStepsToday && lastNumberOfMinutesPercentage < todayPercentage) {
                // Once the goal is met, performance never drops below the share of the goal
                // reached.
                StepsPerformancePercentage = todayPercentage;
            }
        }



        UserModel.CurrentUser.CurrentFloobits = GetFloobits();

        StepCalculatorEventArgs arg = new StepCalculatorEventArgs(stepsToday, goalStepsToday, todayPercentage, NumberOfMinutes, stepsLastNumberOfMinutes, avgStepsLastNumberOfMinutes, lastNumberOfMinutesPercentage, StepsPerformancePercentage);
        if (StepUpdateEventHandler != null)
            StepUpdateEventHandler(this, arg);
    }


    /// <summary>
    /// Zero when there is no historical average, avoiding a division by zero.
    /// </summary>
    public float GetFloobits() {
        float scale = GetFloobitScale();
        return scale > 0? UserModel.CurrentUser.TotalSteps / scale : 0;
    }

    public float GetFloobitScale() {

        // A zero average means no history yet; callers treat a zero scale as no floobits.
        if (UserModel.CurrentUser.HistoricalStepAverage == 0)
            return 0;



        float stepAverage =  UserModel.CurrentUser.HistoricalStepAverage;
        // With a 5000 average the scale is 500 steps per floobit; below 1000 it stays at 100.
        return Mathf.Max(stepAverage, MinAverage) * FloobitMultiplier;
    }

    public double HoursToDestination(float remainingFloobits) {
        // floobits * floobitMultiplier = number of floobits in decimal form
        double result = remainingFloobits * FloobitMultiplier;  

        // floobits * 24 hours in one day gives you hours required to reach destination
        return result * 24;
    }
}
