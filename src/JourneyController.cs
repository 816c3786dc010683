/*
 * Places the user's monster on a five-world journey by its floobit total, publishes journey
 * updates, stops the user at gates and opens them with quest keys, and routes new tracker steps to
 * the right total. Initialize wires step, login and tracker events to UpdateJourney and
 * ProcessIncrementalTrackerData. InitializeJourneyModel then loads the model and raises
 * JourneyReady. Each update computes the world (storing it on the model), progress and ETA, raises
 * JourneyUpdated, and checks the gate for that world. IsStoppedAtGate is shared state: a gate stop
 * sets it and resets TotalSteps, an unlock clears it, and while it is set new steps go nowhere
 * unless a quest is in progress.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public static class JourneyController
{
    /// <summary>
    /// Minimum floobits for each world, by index. Example: 100 up to but not including 190 is world
    /// 2, and 370 or more is world 4.
    /// </summary>
    private static float[] floobitsNeededToEnterWorld = new float[5] {0f, 40f, 100f, 190f, 370f};
    public static int NumberOfWorlds { get{ return floobitsNeededToEnterWorld.Length; } }
    /// <summary>
    /// Null until both a user and a monster exist.
    /// </summary>
    public static JourneyModel CurrentJourney
    { 
        get
        {
            if (UserModel.CurrentUser != null && UserModel.CurrentUser.Monster != null)
            {
                return UserModel.CurrentUser.Monster.Journey;
            }
            return null;
        }
    }
    public static float[] FloobitsNeededToEnterWorld { get { return floobitsNeededToEnterWorld; } }

    public static event Action JourneyReady = null;
    public static event Action<Gate> StoppedAtGate = null;
    public static event Action<Gate> GateUnlocked = null;
    public static event Action RunGateDemo = null;
    public static event EventHandler<JourneyUpdatedEventArgs> JourneyUpdated = null;
    
    /// <summary>
    /// Set by OnStoppedAtGate and cleared by OnGateUnlocked; DetermineStepTarget reads it to hold
    /// back steps at a gate.
    /// </summary>
    public static bool IsStoppedAtGate = false;

    /// <summary>
    /// JourneyReady is hooked to UpdateJourney at once if a user exists, otherwise only after
    /// LoginController reports the user ready. A failed tracker login removes the fetch handler
    /// added on registration.
    /// </summary>
    public static void Initialize()
    {
        StepCalculator.StepUpdateEventHandler += UpdateJourney;
        LoginController.OnMonsterReady += UpdateJourney;
        if (UserModel.CurrentUser != null)
        {
            JourneyReady += UpdateJourney;
        }
        else
        {
            LoginController.OnUserReady += () => {
                JourneyReady += UpdateJourney;
            };
        }

        TrackingServiceController.OnDataTrackingServiceRegistered += RegisterTrackerListeners;
        TrackingServiceController.OnTrackerLoginFailed += (TrackerFailureArgs trackerArgs) => {
            DeregisterTrackerListeners();
        };
    }

    /// <summary>
    /// Requires the monster. The loaded or new model is attached before JourneyReady is raised,
    /// because UpdateJourney reads it from the monster; auto-saving is set up only afterwards.
    /// </summary>
    public static void InitializeJourneyModel()
    {
        new Assert(UserModel.CurrentUser.Monster).IsNotNull();
        JourneyModel model = ObjectSerializer.Load<JourneyModel>(JourneyModel.DefaultSerializationFileName);
        if (model == null)
        {
            model = new JourneyModel();
        }
        UserModel.CurrentUser.Monster.Journey = model;
        if (JourneyReady != null)
        {
            JourneyReady();
        }
        model.SetupAutoSaving();
        model.SetupAutoSavingToParse();
    }

    /// <summary>
    /// Adapter that lets UpdateJourney subscribe to EventHandler-style events such as
    /// StepUpdateEventHandler.
    /// </summary>
    public static void UpdateJourney(object sender, EventArgs e)
    {
        UpdateJourney();
    }

    /// <summary>
    /// Order matters. Computing the args stores the current world on the model, the event goes out,
    /// and then the gate for that world is checked, which may stop the user or unlock the gate with
    /// an earned key.
    /// </summary>
    public static void UpdateJourney()
    {
        JourneyUpdatedEventArgs eventArgs = GetJourneyUpdatedEventArgs();
        OnJourneyUpdated(eventArgs);
        ShowAndUnlockGateIfNecessary((World)eventArgs.CurrentWorld);
    }

    /// <summary>
    /// Example: 130 floobits is world 2, with progress (130 - 100) / (190 - 100) = 0.333 and 60
    /// floobits remaining. StepCalculator turns those 60 into an ETA.
    /// </summary>
    private static JourneyUpdatedEventArgs GetJourneyUpdatedEventArgs()
    {
        float currentFloobits = UserModel.CurrentUser.CurrentFloobits;
        int currentWorld = CalculateCurrentWorld(currentFloobits);
        float currentProgress = GetCurrentWorldProgressPercent(currentFloobits, currentWorld);
        float floobitsRemaining = GetFloobitsRemainingToNextWorld(currentFloobits, currentWorld);
        TimeSpan eta = GetCurrentETAToNextWorld(floobitsRemaining);
        JourneyUpdatedEventArgs args = new JourneyUpdatedEventArgs(
            currentFloobits, 
            currentWorld, 
            currentProgress,
            eta);

        return args;
    }

    /// <summary>
    /// Adds the key once only and writes the list back through the KeysEarned property.
    /// </summary>
    public static void EarnKey(QuestKey key)
    {
        JourneyModel journey = UserModel.CurrentUser.Monster.Journey;
        List<QuestKey> keysEarned = journey.KeysEarned;
        if (!keysEarned.Contains(key))
            keysEarned.Add(key);
        journey.KeysEarned = keysEarned;
    }

    /// <summary>
    /// Only earned keys go further. The key is recorded as used before the world is checked, so it
    /// stays used even when it is logged as the wrong key. The alien city needs both keys:
    /// AlienCity1 alone shows a dialog, and AlienCity2 opens Gate.AlienCity2 only once AlienCity1
    /// has been used.
    /// </summary>
    public static void UseKey(QuestKey key)
    {
        JourneyModel journey = CurrentJourney;
        World currentWorld = (World)journey.CurrentWorld;
        if (journey.KeysEarned.Contains(key))
        {
            List<QuestKey> keysUsed = journey.KeysUsed;
            if (!keysUsed.Contains(key))
            { 
                keysUsed.Add(key);
            }
            journey.KeysUsed = keysUsed;
            switch (key)
            {
                case QuestKey.IceWorld:
                    if (currentWorld == World.IceWorld)
                    {
                        OnGateUnlocked(Gate.IceWorld);
                    }
                    else
                    {
                        WrongKey(currentWorld, key);
                    }                
                    break;
                case QuestKey.FruitForest:
                    if (currentWorld == World.FruitForest)
                    {
                        OnGateUnlocked(Gate.FruitForest);
                    }
                    else
                    {
                        WrongKey(currentWorld, key);
                    }    
                    break;
                case QuestKey.DinoBeach:
                    if (currentWorld == World.DinoBeach)
                    {
                        OnGateUnlocked(Gate.DinoBeach);
                    }
                    else
                    {
                        WrongKey(currentWorld, key);
                    }    
                    break;
                case QuestKey.AlienCity1:
                    if (currentWorld == World.AlienCity)
                    {
                        GenericExpandingDialogScript.CreateDialogInstance(
                            "Looks like you need two keys for this gate!", 
                            "Quest", 
                            0
                        ).ShowDialog();
                    }
                    else
                    {
                        WrongKey(currentWorld, key);
                    }    
                    break;
                case QuestKey.AlienCity2:
                    if (currentWorld == World.AlienCity)
                    {
                        if (keysUsed.Contains(QuestKey.AlienCity1))
                        {
                            OnGateUnlocked(Gate.AlienCity2);
                        }
                    }
                    else
                    {
                        WrongKey(currentWorld, key);
                    }    
                    break;
            }
        }
        else
        {
            Debug.LogError("Tried to use a key that has not yet been earned!");
        }
    }

    public static void OnRunGateDemo()
    {
        if (RunGateDemo != null)
            RunGateDemo();  
    }

    /// <summary>
    /// Steps spanning the current world, truncated to int. Example: world 1 spans 100 - 40 = 60
    /// floobits, which at a scale of 100 steps per floobit is 6000 steps.
    /// </summary>
    public static int GetStepsBetweenLastWorldAndNext(float floobitScale, int currentWorldIndex)
    {
        return (int)(GetFloobitsBetweenLastWorldAndNext(currentWorldIndex) * floobitScale);
    }

    /// <summary>
    /// Returns 0 for a negative index and for the last world, which has no next world.
    /// </summary>
    public static float GetFloobitsBetweenLastWorldAndNext(int currentWorldIndex)
    {
        if (currentWorldIndex >= 0 && currentWorldIndex + 1 < floobitsNeededToEnterWorld.Length)
        {
            float previousWorldMinimumFloobits = floobitsNeededToEnterWorld[currentWorldIndex];
            float nextWorldMinimumFloobits = floobitsNeededToEnterWorld[currentWorldIndex + 1];
            float floobitsBetweenWorlds = nextWorldMinimumFloobits - previousWorldMinimumFloobits;
            return floobitsBetweenWorlds;
        }
        return 0;
    }

    /// <summary>
    /// Returns 0 in the last world; otherwise the next threshold minus the total, e.g. 190 - 130 =
    /// 60 in world 2.
    /// </summary>
    public static float GetFloobitsRemainingToNextWorld(float currentFloobits, int currentWorld)
    {
        int nextWorld = currentWorld + 1;
        if (nextWorld >= floobitsNeededToEnterWorld.Length)
        {
            return 0;
        }
        float nextWorldFloobits = floobitsNeededToEnterWorld[nextWorld];
        float floobitsRemaining = nextWorldFloobits - currentFloobits;
        return floobitsRemaining;
    }

    /// <summary>
    /// Returns a 0 to 1 fraction, not a percent. It is 1 for the last world, and 0 with an error
    /// for a negative world.
    /// </summary>
    public static float GetCurrentWorldProgressPercent(float currentFloobits, int currentWorld)
    {
        int maxWorldIndex = floobitsNeededToEnterWorld.Length - 1;
        if (currentWorld >= maxWorldIndex)
        {
            return 1f;
        }
        else if (currentWorld < 0)
        {
            Debug.LogError("Current World is less than 0.");
            return 0f;
        }
        else
        {
            float floobitsSinceCurrentWorld = currentFloobits - floobitsNeededToEnterWorld[currentWorld];
            int nextWorld = currentWorld + 1;
            float floobitsBetweenWorlds = floobitsNeededToEnterWorld[nextWorld] - floobitsNeededToEnterWorld[currentWorld];
            float progressPercent = floobitsSinceCurrentWorld / floobitsBetweenWorlds;
            return progressPercent;
        }
    }

    private static void RegisterTrackerListeners()
    {
        TrackingServiceController.TrackingService.DataFetchComplete += ProcessIncrementalTrackerData;
    }

    private static void DeregisterTrackerListeners()
    {
        TrackingServiceController.TrackingService.DataFetchComplete -= ProcessIncrementalTrackerData;
    }

    /// <summary>
    /// Tracker totals are cumulative for the day, so only the change since the stored total is
    /// added. Example: stored 4000 and fetched 4500 give 500 steps, and the streak bonus is applied
    /// before distribution. A lower fetched total gives 0 steps but still replaces the stored
    /// total.
    /// </summary>
    private static void ProcessIncrementalTrackerData(object sender, TrackerEventArgs trackerData)
    {
        if (trackerData.TotalStepsForToday == UserModel.CurrentUser.TodaysStepTotal)
        {
            //dup fetch.
            return;
        }

        int difference = trackerData.TotalStepsForToday - UserModel.CurrentUser.TodaysStepTotal;
        difference = difference < 0 ? 0 : difference;

        UserModel.CurrentUser.TodaysStepTotal = trackerData.TotalStepsForToday;
        UserModel.CurrentUser.LastStepUpdate = DateTime.Now;   

        difference = StreakController.ApplyStreakBonus(difference);

        DistributeStepsAppropriately(difference);

        // Once today's total passes a daily goal above 1000 steps, queues the streak001 dialog as
        // a life event; this happens on every qualifying fetch.
        if (UserModel.CurrentUser.DailyStepGoal > 1000 && UserModel.CurrentUser.TodaysStepTotal > UserModel.CurrentUser.DailyStepGoal)
        {
            LifeEventManager.QueueLifeEvent(() =>
                {
                    SA_Singleton<DialogController>.instance.ShowDialogForID("streak001", string.Empty);
                },
                20f,
                "Streak001"); 
        }
    }

    /// <summary>
    /// Quest steps are converted to floobits by dividing by the floobit scale, e.g. 500 steps at a
    /// scale of 100 give 5 floobits.
    /// </summary>
    private static void DistributeStepsAppropriately(int stepCount)
    {
        Debug.Log(string.Format("{0} steps being given to {1}", stepCount, DetermineStepTarget()));
        switch (DetermineStepTarget())
        {
            case StepTarget.None:
                //Do nothing.
                break;
            case StepTarget.TotalSteps:
                float floobitsBefore = StepCalculator.instance.GetFloobits();
                UserModel.CurrentUser.TotalSteps += stepCount;
                // The team's total grows by the floobits these steps earn.
                if (GamePodController.CurrentGamePod != null)
                {
                    GamePodController.CurrentGamePod.AddUserFloobitDelta(StepCalculator.instance.GetFloobits() - floobitsBefore);
                }
                break;
            case StepTarget.CurrentQuestSteps:
                PublicUserModel userPublicModel = UserModel.CurrentUser.PublicModel;
                if (userPublicModel != null)
                {
                    float questFloobits = stepCount / StepCalculator.instance.GetFloobitScale();
                    userPublicModel.QuestFloobits += questFloobits;
                    if (QuestController.CurrentQuest != null)
                    {
                        QuestController.CurrentQuest.ComputeStatus();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// An in-progress quest takes the steps even at a gate; at a gate with no such quest, the steps
    /// are discarded.
    /// </summary>
    private static StepTarget DetermineStepTarget()
    {
        if (QuestController.CurrentQuest != null && QuestController.CurrentQuest.Status == QuestStatus.InProgress)
        {
            return StepTarget.CurrentQuestSteps;
        }
        else if (IsStoppedAtGate)
        {
            return StepTarget.None;
        }
        return StepTarget.TotalSteps;
    }

    /// <summary>
    /// Also writes the world to the model and stamps EnteredCurrentWorld when it changes. Below
    /// floobitsNeededToEnterWorld[1] no branch matches, so the stored world is kept.
    /// </summary>
    private static int CalculateCurrentWorld(float currentFloobits)
    {
        JourneyModel journey = UserModel.CurrentUser.Monster.Journey;
        int previousWorldNumber = journey.CurrentWorld;
        if (currentFloobits >= floobitsNeededToEnterWorld[1] && currentFloobits < floobitsNeededToEnterWorld[2])
        {
            journey.CurrentWorld = 1;
        }
        else if (currentFloobits >= floobitsNeededToEnterWorld[2] && currentFloobits < floobitsNeededToEnterWorld[3])
        {
            journey.CurrentWorld = 2;
        }
        else if (currentFloobits >= floobitsNeededToEnterWorld[3] && currentFloobits < floobitsNeededToEnterWorld[4])
        {
            journey.CurrentWorld = 3;
        }
        else if (currentFloobits >= floobitsNeededToEnterWorld[4])
        {
            journey.CurrentWorld = 4;
        }
        if (previousWorldNumber != journey.CurrentWorld)
        {
            journey.EnteredCurrentWorld = DateTime.Now;
        }
        return journey.CurrentWorld;
    }
    /// <summary>
    /// StepCalculator returns hours, which are converted to a TimeSpan.
    /// </summary>
    private static TimeSpan GetCurrentETAToNextWorld(float currentFloobitsRemainingToNextWorld)
    {
        double eta = StepCalculator.instance.HoursToDestination(currentFloobitsRemainingToNextWorld);
        return TimeSpan.FromHours(eta);
    }


    /// <summary>
    /// Runs on every update. Each gate world whose key is unused stops the user again, then spends
    /// an earned key right away. The alien city stays stopped at Gate.AlienCity1 until both keys
    /// are used; AlienCity1 is tried before AlienCity2, so both can open in one pass. Worlds with
    /// no case do nothing.
    /// </summary>
    private static void ShowAndUnlockGateIfNecessary(World currentWorld)
    {
        switch (currentWorld)
        {
            case World.IceWorld:
                if (!CurrentJourney.KeysUsed.Contains(QuestKey.IceWorld))
                {
                    OnStoppedAtGate(Gate.IceWorld);
                    if (CurrentJourney.KeysEarned.Contains(QuestKey.IceWorld))
                    {
                        UseKey(QuestKey.IceWorld);
                    }
                }
                break;
            case World.FruitForest:
                if (!CurrentJourney.KeysUsed.Contains(QuestKey.FruitForest))
                {
                    OnStoppedAtGate(Gate.FruitForest);
                    if (CurrentJourney.KeysEarned.Contains(QuestKey.FruitForest))
                    {
                        UseKey(QuestKey.FruitForest);
                    }
                }
                break;
            case World.DinoBeach:
                if (!CurrentJourney.KeysUsed.Contains(QuestKey.DinoBeach))
                {
                    OnStoppedAtGate(Gate.DinoBeach);
                    if (CurrentJourney.KeysEarned.Contains(QuestKey.DinoBeach))
                    {
                        UseKey(QuestKey.DinoBeach);
                    }
                }
                break;
            case World.AlienCity:
                if (!CurrentJourney.KeysUsed.Contains(QuestKey.AlienCity1) ||
                    !CurrentJourney.KeysUsed.Contains(QuestKey.AlienCity2))
                {
                    OnStoppedAtGate(Gate.AlienCity1);
                    if (CurrentJourney.KeysEarned.Contains(QuestKey.AlienCity1))
                    {
                        UseKey(QuestKey.AlienCity1);
                    }
                    if (CurrentJourney.KeysEarned.Contains(QuestKey.AlienCity2))
                    {
                        UseKey(QuestKey.AlienCity2);
                    }
                }
                break;
        }
    }

    private static void WrongKey(World world, QuestKey key)
    {
        Debug.LogError("Attempted to use the wrong key for the current world! Attempted to use " + key + " on the gate in front of " + world + ".");
    }

    /// <summary>
    /// Sets TotalSteps to one step above the gate world's threshold times the scale, e.g. threshold
    /// 100 at scale 100 gives 10001. The value is set whether the user had more steps or fewer.
    /// </summary>
    private static void ResetTotalStepsToGate(Gate gate)
    {
        if (UserModel.CurrentUser == null || StepCalculator.instance == null)
        {
            return;
        }
        float floobitsNeededForWorld = FloobitsNeededToEnterWorld[(int)GateController.GetWorldForGate(gate)];
        int maxNumberOfSteps = (int)(StepCalculator.instance.GetFloobitScale() * floobitsNeededForWorld) + 1;
        Debug.LogWarning(string.Format("Removing {0} steps from the user to put them in front of the world.", UserModel.CurrentUser.TotalSteps - maxNumberOfSteps));
        UserModel.CurrentUser.TotalSteps = maxNumberOfSteps;
    }

    /// <summary>
    /// Listeners hear the stop before the steps are reset and the flag is set.
    /// </summary>
    private static void OnStoppedAtGate(Gate gate)
    {
        if (StoppedAtGate != null)
            StoppedAtGate(gate);

        ResetTotalStepsToGate(gate);
        
        IsStoppedAtGate = true;
    }

    /// <summary>
    /// Clearing the flag sends later steps back to TotalSteps.
    /// </summary>
    private static void OnGateUnlocked(Gate gate)
    {
        if (GateUnlocked != null)
            GateUnlocked(gate);

        IsStoppedAtGate = false;
    }

    /// <summary>
    /// Sender is null because the class is static.
    /// </summary>
    private static void OnJourneyUpdated(JourneyUpdatedEventArgs e)
    {
        EventHandler<JourneyUpdatedEventArgs> handler = JourneyUpdated;
        if (handler != null) {
            handler(null, e);
        }
    }
}

/// <summary>
/// Snapshot from one UpdateJourney call; CurrentWorldProgressPercent holds a 0 to 1 fraction.
/// </summary>
public class JourneyUpdatedEventArgs : EventArgs
{
    public float CurrentFloobits;
    public float CurrentWorldProgressPercent;
    public int CurrentWorld;
    public TimeSpan CurrentETAToNextWorld;

    public JourneyUpdatedEventArgs(float currentFloobits, int currentWorld, float currentWorldProgressPercent, TimeSpan currentETAToNextWorld)
    {
        CurrentFloobits = currentFloobits;
        CurrentWorld = currentWorld;
        CurrentWorldProgressPercent = currentWorldProgressPercent;
        CurrentETAToNextWorld = currentETAToNextWorld;
    }
}
