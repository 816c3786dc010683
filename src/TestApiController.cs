/*
 * Serves random step data through the BaseDataController interface. Login finishes at once. While
 * polling of the step type runs, each cycle adds a random amount to a static daily total and
 * reports it. A history query loads saved records and adds random records for today and the 20
 * days before it that are no older than the newest saved one. It then saves the list and reports
 * it.
 */
using UnityEngine;
using System.Collections;
using Parse;
using System;
using System.Collections.Generic;

public class TestApiController : BaseDataController {
    //if true, tries to provide step data that mimics api data
    const bool UseRandom = true;

    /// <summary>
    /// Static, so every instance shares it. HistoryCallback resets it to a random value from 0 to
    /// 4999, and each poll cycle then adds to it.
    /// </summary>
    static int TestSteps = 0;                                         // Steps for today
    // Load level enmu for generating random steps between different values
    StepLoad Load = StepLoad.MediumLoad;
    IEnumerator pollingRoutine;

    /// <summary>
    /// Each value is the exclusive upper bound of one poll's random increment; with MediumLoad that
    /// is 0 to 999.
    /// </summary>
    private enum StepLoad : int {
        SmallLoad = 100,
        MediumLoad = 1000,
        ShitLoad = 10000,
    }

    public override TrackingTypeEnum TrackingCapabilities { 
        get {
            return TrackingTypeEnum.step | TrackingTypeEnum.calorie | TrackingTypeEnum.sleep;
        } 
    }



    #region BaseDataController
    // Live data
    public override void Login() {

        // No credentials are checked, and IsLoggedIn always reports true.
        OnLoginComplete();
    }


    public override void QueryForUserData() {
        
    }
       

    public override void QueryForTrackingData(TrackingTypeEnum type) {
 
    }

    public override void QueryForHistoricalTrackingData(TrackingTypeEnum type, int numDays) { //get all previous steps
        QueryHistoricalData(type, numDays);
    }

    public override void StartPollingForTrackingData(TrackingTypeEnum type, int updateTime) {
        ParseProcessQueue.QueueOnMainThread(() => {
        
            // Set on the main thread before starting the coroutine, so it reads the new type on
            // its first pass. A poll still running (started again, or within its wait after
            // StopPolling) is stopped first, so only one adds steps.
            KeepPolling = true;
            TrackingType = type;
            if (pollingRoutine != null)
                GlobalDispatcher.SharedMonoBehavior.StopCoroutine(pollingRoutine);
            pollingRoutine = PollForActivityData(updateTime);
            GlobalDispatcher.SharedMonoBehavior.StartCoroutine(pollingRoutine);

        }); 

    }

    /// <summary>
    /// Only clears flags. A running coroutine ends after its current wait, when the loop checks
    /// KeepPolling again.
    /// </summary>
    public override void StopPolling() {
        KeepPolling = false;
        IsPolling = false;
    }
        
    public override bool IsLoggedIn() {
        return true;
    }

    public override Sprite GetIcon() {
        return Resources.Load<Sprite>("TestIcon");
    }

    #endregion BaseDataController

    #region Real API queries

    private void RequestActivityData(string startTime = "", string endTime = "", string callback = "") {

        // Range with int arguments excludes the maximum, and the new total is reported as steps
        // since midnight.
        TestSteps += UnityEngine.Random.Range(0, (int)Load);


        OnDataFetchComplete(new TrackerEventArgs (TestSteps, TrackingType));
  
    }

    private IEnumerator PollForActivityData(int pollingTime = 5) { 
        while(KeepPolling) {
            IsPolling = true;                                                       // job of polling is to give us data we are looking for
                        

            DateTime now       = DateTime.Now;
            string endTime      = now.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");         //CURRENT DATE
            string startTime    = GetBeginningOfDay();                              //START OF DAY


            // Only the step type produces data, but every type still waits out the interval.
            switch (TrackingType)
            {
                case TrackingTypeEnum.step:  
                    RequestActivityData(startTime, endTime);
                    break;
                default:
                    break;
            }

            yield return new WaitForSeconds(pollingTime);
            IsPolling = false;
        }
    }

    private void QueryHistoricalData(TrackingTypeEnum type, int numDaysBack = 4) {
        #region TestingCode

        if (UseRandom)
        {
            GlobalDispatcher.SharedMonoBehavior.StartCoroutine(HistoryCallback());
        }

        #endregion TestingCode
    }

    #endregion Real API queries

    #region Callbacks

    /// <summary>
    /// Waits five seconds before building the records, and callers get the result only through
    /// OnHistoryDataFetchComplete.
    /// </summary>
    IEnumerator HistoryCallback() {
        TestSteps = UnityEngine.Random.Range(0, 5000);

        yield return new WaitForSeconds(5);

        List<object> activities = new List<object>();

        TestApiModel testData = TestApiModel.Load();
        DateTime newestSavedRecord = DateTime.MinValue;

        if (testData != null) {
            activities = testData.Activites;

            //find newest saved record
            activities.ForEach(record => {
                var dic = record as Dictionary<string, object>;
                if (dic != null) {
                    try {
                        // A record with a missing or unparseable dateTime is passed over by the
                        // empty catch and does not count toward the newest time.
                        var recordTime = DateTime.Parse((string)dic["dateTime"]);

                        if (recordTime > newestSavedRecord)
                            newestSavedRecord = recordTime;
                    } catch {
                    }
                }
            });
        } else {
            testData = new TestApiModel();
        }

        //generate random records between the latest one found and now
        for(int i = 20; i >= 0; i--) {
            for(int j = 0; j <= UnityEngine.Random.Range(1,100); j++) {
                var now = DateTime.Now.AddDays(-i);
                var dateTimeString = new DateTime(now.Year, now.Month, now.Day,
                    UnityEngine.Random.Range(1, 24), UnityEngine.Random.Range(1, 60), UnityEngine.Random.Range(1, 60), 0).ToString();
                
                // Records older than the newest saved one are dropped, so each run keeps only
                // records at or after that time. Each time is written with ToString and read back
                // with Parse under the same culture.
                if (DateTime.Parse(dateTimeString) < newestSavedRecord)
                    continue;
                
                var value = UnityEngine.Random.Range(0,1000);
                var record = new Dictionary<string, object>() {{"dateTime", dateTimeString}, {"value", value}};

                activities.Add(record);
            }
        }

        // When the data was loaded, activities is already that list, so the assignment only
        // matters for a newly created model.
        testData.Activites = activities;
        testData.Save();

        OnHistoryDataFetchComplete(new TrackerHistoryEventArgs(activities, TrackingTypeEnum.step));
    }
    #endregion Callbacks
}
