/*
 * Connects to the Fitbit Web API over OAuth 2.0 and reports step data through the events of its
 * base controller. Login first uses an unexpired token from PlayerPrefs. Failing that, it sends a
 * stored refresh token, and failing that, it opens the browser sign-in and waits for the redirect
 * URL through OnOpenURL. The code from that URL is exchanged for tokens, which TokenSuccess saves.
 * Data requests carry the access token as a Bearer header, and any failed reply goes through
 * ErrorHandler, which tries a refresh and otherwise fails the login and deletes the stored tokens.
 * Today's steps are summed from 15-minute data, either once or from a polling coroutine. History
 * is built by a chain of callbacks: intraday data day by day, then daily totals for older days.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using System.Text;

using UnityEngine;
using Facebook;

using BestHTTP;
using System.Security.Cryptography;

using Parse;

public class FitBitApiController: BaseDataController {

    /// <summary>
    /// PlayerPrefs keys read only by the constructor, into oauthToken and oauthTokenSecret.
    /// </summary>
    private static string ACCESS_TOKEN_PARAM = "FitBitAccessToken";
    private static string ACCESS_TOKEN_SECRET_PARAM = "FitBitAccessTokenSecret";

    /// <summary>
    /// PlayerPrefs keys of the OAuth 2.0 session: the access token, the refresh token, and the
    /// token expiry as a UTC string written by TokenSuccess.
    /// </summary>
    private static string TOKEN_KEY = "FitBitAccessToken";
    private static string REFRESH_TOKEN_KEY = "FitBitRefreshToken";
    private static string TOKEN_EXPIRE = "FitBitTokenExpiration";

    private bool foundTehCodez = false;
    /// <summary>
    /// Set while the browser sign-in is open, so a second StartAuthProcess neither reopens it nor
    /// subscribes CheckForAuthCode twice. FailLogin and TokenSuccess clear it.
    /// </summary>
    private bool WaitingForAuth = false;


    private string RequestTokenURL = "https://api.fitbit.com/oauth/request_token";
    private string RequestAccessTokenURL = "https://api.fitbit.com/oauth/access_token";
    private string BaseApiURL = "https://api.fitbit.com";
    private string AuthWebURL = "https://fitbit.com/oauth/authorize";
    private string OAuth2Url = "https://www.fitbit.com/oauth2/authorize";

    private string ClientID = "YOUR_FITBIT_CLIENT_ID";
    public string oauthConsumerKey = "YOUR_FITBIT_CONSUMER_KEY";
    public string oauthConsumerSecret = "YOUR_FITBIT_CONSUMER_SECRET";

    public string oauthToken = string.Empty;
    public string oauthVerifier = string.Empty;
    public string oauthTokenSecret = string.Empty;
    public string accessToken = string.Empty;
    public string RefreshToken = string.Empty;

    private string oauthNonce = string.Empty;
    private string oauthTimeStamp = string.Empty;

    private string FitBitUserId = string.Empty;


    public Dictionary<string, object> AuthData = new Dictionary<string, object>();

    /// <summary>
    /// Filled by the history chain with 15-minute points for the recent days, followed by daily
    /// totals for older days. The whole list goes to OnHistoryDataFetchComplete.
    /// </summary>
    private List<object> HistoricalData = new List<object>();

    private bool OAuth2 = true;
    /// <summary>
    /// Days back for the daily-totals request made when the intraday chain ends.
    /// </summary>
    private int numDaysHistory;

    /// <summary>
    /// Loads the two token fields only if both keys exist. The OAuth 2.0 access token is read
    /// later, in StartAuthProcess.
    /// </summary>
    public FitBitApiController () {

        if (PlayerPrefs.HasKey (ACCESS_TOKEN_PARAM) && PlayerPrefs.HasKey (ACCESS_TOKEN_SECRET_PARAM)) {
            oauthToken = PlayerPrefs.GetString (ACCESS_TOKEN_PARAM);	
            oauthTokenSecret = PlayerPrefs.GetString (ACCESS_TOKEN_SECRET_PARAM);	
        }

    }

    public override TrackingTypeEnum TrackingCapabilities {

        get { return TrackingTypeEnum.step | TrackingTypeEnum.calorie | TrackingTypeEnum.sleep; }

    }

    /// <summary>
    /// Without a connection the login fails at once with code 400 and an empty message, which also
    /// deletes the stored tokens.
    /// </summary>
    public override void Login() {

        if (NetworkMonitor.ConnectionAvailable) {
            StartAuthProcess();
        }else{
            FailLogin (400, string.Empty);
        }
    }

    public override void Logout() {
        InvalidateToken ();
    }

    public override void QueryForUserData() {

    }

    /// <summary>
    /// The type argument isn't read. Today's step request is made only while an access token is
    /// held.
    /// </summary>
    public override void QueryForTrackingData(TrackingTypeEnum type) {

        if (this.IsLoggedIn ()) {
            RequestActivityDataForToday (new OnRequestFinishedDelegate (this.OnRequestActivityCallback));
        }

    }

    /// <summary>
    /// The number of days of data that is queried for deicdates how much data is queried
    /// </summary>
    /// <param name="type">Type.</param>
    /// <param name="numDays">Number Days.</param>
    public override void QueryForHistoricalTrackingData(TrackingTypeEnum type, int numDays) {

        Debug.Log ("Querying historical data");

        // QueryHistoricalData takes numDays directly. numDaysHistory is read only by
        // OnHourlyHistoricalActivityCallback, once the intraday chain reaches its cutoff.
        if (this.IsLoggedIn ()) {
            QueryHistoricalData (type, numDays);
            numDaysHistory = numDays;
        }

    }

    public override void StartPollingForTrackingData(TrackingTypeEnum type, int updateTime) {



        // Queued onto the main thread, so the fields are set and the coroutine is started there.
        // The coroutine runs until StopPolling clears KeepPolling.
        ParseProcessQueue.QueueOnMainThread (() => {

            KeepPolling = true;
            TrackingType = type;
            GlobalDispatcher.SharedMonoBehavior.StartCoroutine (PollForActivityData (updateTime));

        });


    }

    /// <summary>
    /// A running PollForActivityData loop finishes its current wait and then exits without sending
    /// another request.
    /// </summary>
    public override void StopPolling() {
        KeepPolling = false;
        IsPolling = false;
    }

    /// <summary>
    /// True once GetTokenIfValid or TokenSuccess has set an access token. The token is not checked
    /// with the server here.
    /// </summary>
    public override bool IsLoggedIn() {

        return (accessToken != string.Empty);
    }

    public override Sprite GetIcon() {

        return Resources.Load<Sprite>("FitBitIcon");

    }

    /// <summary>
    /// Clearing WaitingForAuth lets the next StartAuthProcess open the browser again.
    /// InvalidateToken deletes both stored tokens, so that next login skips the token and refresh
    /// steps and goes to the browser sign-in.
    /// </summary>
    void FailLogin(int errorCode = 400, string errorMessage = "") {

        WaitingForAuth = false;
        InvalidateToken ();

        TrackerFailureArgs args = new TrackerFailureArgs (errorCode, errorMessage);
        this.OnLoginFailed (args);

    }


    #region  --- OAuth 2.0 Version -----



    public void StartAuthProcess() {

        // A valid stored token completes the login; only without one is a stored refresh token
        // tried, and then the browser sign-in.
        string token = GetTokenIfValid ();

        if (token != string.Empty) {

            this.OnLoginComplete ();
            return;
        }

        if (TryRefreshToken ()) {
            return;
        }

        // While a sign-in is pending, later calls return here. The flag stays set until FailLogin
        // or TokenSuccess runs.
        if (WaitingForAuth) {
            return;
        }

        WaitingForAuth = true;

        // Add the response handler for the authorization redirect.
        SharedMonoBehavior.OnOpenURL += CheckForAuthCode;

        // Start the authentication request.
        string url = OAuth2Url;
        // Asks for the code flow with the activity scope; the code comes back in the query of the
        // redirect URL.
        url += "?response_type=code";
        url += "&client_id=" + ClientID;
        url += "&scope=activity";

        Application.OpenURL (url);

    }

    /// <summary>
    /// Returns the stored token only while its expiry lies ahead. The expiry string ends in Z, so
    /// Convert.ToDateTime yields local time, which can be compared with DateTime.Now. Also sets
    /// accessToken, to empty when the token is missing or expired.
    /// </summary>
    string GetTokenIfValid() {

        string token = string.Empty;

        if (PlayerPrefs.HasKey (TOKEN_EXPIRE)) {

            DateTime expire = Convert.ToDateTime (PlayerPrefs.GetString (TOKEN_EXPIRE));

            if (PlayerPrefs.HasKey (TOKEN_KEY) && expire > DateTime.Now) {
                token = PlayerPrefs.GetString (TOKEN_KEY);
            }
        }

        accessToken = token;

        return token;
    }

    /// <summary>
    /// TOKEN_EXPIRE is kept, but GetTokenIfValid also requires TOKEN_KEY, so no token is returned
    /// after this.
    /// </summary>
    void InvalidateToken() {

        accessToken = string.Empty;

        PlayerPrefs.DeleteKey(TOKEN_KEY);
        PlayerPrefs.DeleteKey (REFRESH_TOKEN_KEY);

    }

    /// <summary>
    /// True means a refresh request was sent, not that it succeeded. The outcome arrives in
    /// RefreshTokenRequestHandler, which either completes or fails the login.
    /// </summary>
    bool TryRefreshToken() {

        if (PlayerPrefs.HasKey (REFRESH_TOKEN_KEY)) {

            RefreshToken = PlayerPrefs.GetString (REFRESH_TOKEN_KEY);

            RequestAuthTokenWithRefreshToken (RefreshToken);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Every opened URL reaches this handler. Only a URL containing "fitbit" and a query part is
    /// handled; any other leaves the handler subscribed for the next URL. Example: a redirect
    /// ending in "?code=abc" gives Params["code"] = "abc", which is then exchanged for tokens.
    /// </summary>
    void CheckForAuthCode(string url) {

        Debug.Log (url);

        if (url.Contains ("fitbit")) {

            var components = url.Split (new char[]{ '?' });

            if (components.Length > 1) {


                Dictionary<string, string> Params = GetRequestParameters (components [1]);

                //Check for errors.
                if (Params.ContainsKey ("error")) {
                    Debug.LogWarning ("Authentication Error: " + Params ["error"]);
                    // Unsubscribed here too, so the next login adds the handler only once.
                    SharedMonoBehavior.OnOpenURL -= CheckForAuthCode;
                    this.FailLogin (400);
                    return;
                }

                // Get the code so it can be exchanged for the access token.
                if (Params.ContainsKey ("code")) {
                    string code = Params ["code"];
                    this.RequestAuthToken (code, url);
                }
                        
                // The handler is removed after a code is handed on, and also when the query holds
                // neither a code nor an error.
                SharedMonoBehavior.OnOpenURL -= CheckForAuthCode;

            }
        }
    }

    /// <summary>
    /// Exchanges the authorization code at the token endpoint with HTTP Basic authentication: the
    /// base64 of ClientID and the consumer secret joined by a colon.
    /// </summary>
    void RequestAuthToken(string code, string redirectUri) {

        string url = BaseApiURL + "/oauth2/token";

        var request = new HTTPRequest (new Uri (url), HTTPMethods.Post, new OnRequestFinishedDelegate (this.TokenRequestHandler));

        string oauthString = ClientID + ":" + oauthConsumerSecret;
        string authValue = "Basic " + Convert.ToBase64String (new ASCIIEncoding ().GetBytes (oauthString));

        request.SetHeader ("Authorization", authValue);

        request.AddField ("code", code);
        request.AddField ("client_id", this.ClientID);
        request.AddField ("grant_type", "authorization_code");

        request.Send ();

    }


    /// <summary>
    /// Uses the same endpoint and Basic header as RequestAuthToken, but with the refresh_token
    /// grant.
    /// </summary>
    void RequestAuthTokenWithRefreshToken(string refreshToken) {

        string url = BaseApiURL + "/oauth2/token";

        var request = new HTTPRequest (new Uri (url), HTTPMethods.Post, new OnRequestFinishedDelegate (this.RefreshTokenRequestHandler));

        string oauthString = ClientID + ":" + oauthConsumerSecret;
        string authValue = "Basic " + Convert.ToBase64String (new ASCIIEncoding ().GetBytes (oauthString));

        request.SetHeader ("Authorization", authValue);

        request.AddField ("refresh_token", refreshToken);
        request.AddField ("grant_type", "refresh_token");

        request.Send ();

    }

    void TokenRequestHandler(HTTPRequest request, HTTPResponse response) {

        // No response (the request failed, e.g. offline), or any body containing "error", even as
        // part of another word, counts as a failed exchange.
        if (response == null || response.DataAsText.Contains ("error")) {

            Debug.LogWarning (response?.DataAsText);

            accessToken = string.Empty;
            PlayerPrefs.DeleteKey (TOKEN_KEY);

            // A failed code exchange falls back to a stored refresh token before failing the
            // login.
            if (!TryRefreshToken ()) {
                FailLogin (400);
            }
            return;
        }

        this.TokenSuccess (response);       

    }

    /// <summary>
    /// A failed refresh ends in FailLogin, which deletes the refresh token too, so the next login
    /// opens the browser sign-in rather than retrying the refresh.
    /// </summary>
    void RefreshTokenRequestHandler(HTTPRequest request, HTTPResponse response) {

        if (response == null || response.DataAsText.Contains ("error")) {

            Debug.LogWarning (response?.DataAsText);
            FailLogin (400);
            return;
        }

        this.TokenSuccess (response);       

    }

    /// <summary>
    /// Saves each token field present in the JSON reply; a missing field leaves its stored value as
    /// it was. Example: expires_in 28800 stores the current UTC time plus 8 hours, which
    /// GetTokenIfValid later checks against.
    /// </summary>
    void TokenSuccess(HTTPResponse response) {

        AuthData = Json.Deserialize (response.DataAsText) as Dictionary<string, object>;

        if (AuthData.ContainsKey ("access_token")) {

            accessToken = AuthData ["access_token"] as string;

            PlayerPrefs.SetString (TOKEN_KEY, accessToken);
        }

        if (AuthData.ContainsKey("refresh_token")) {

            RefreshToken = AuthData ["refresh_token"] as string;

            PlayerPrefs.SetString (REFRESH_TOKEN_KEY, RefreshToken);

        }

        if (AuthData.ContainsKey("user_id")) {

            FitBitUserId = AuthData ["user_id"] as string;
        }

        if (AuthData.ContainsKey("expires_in")) {

            // MiniJSON returns a boxed number, so it is turned into a string and parsed to an int.
            int tokenLife = int.Parse (AuthData ["expires_in"].ToString ());

            PlayerPrefs.SetString (TOKEN_EXPIRE, DateTime.UtcNow.AddSeconds (tokenLife).ToString ("yyyy-MM-ddTHH:mm:ss.fffZ"));

            Debug.Log ("Got token that expires in " + tokenLife + " seconds");
        }

        WaitingForAuth = false;
        this.OnLoginComplete ();  


    }

    /// <summary>
    /// Each API call sends the current accessToken as a Bearer header. Post is the default verb,
    /// but every caller here passes Get.
    /// </summary>
    void FitBitApiRequest(string url, OnRequestFinishedDelegate callback, HTTPMethods verb = HTTPMethods.Post) {

        var request = new HTTPRequest (new Uri (url), verb, callback);

        string authorization = "Bearer " + accessToken;

        request.SetHeader ("Authorization", authorization);

        request.Send ();

    }

    /// <summary>
    /// All data callbacks route failures here: a stored refresh token is tried, and without one the
    /// login fails and the tokens are deleted.
    /// </summary>
    void ErrorHandler(string errorInfo) {

        Debug.LogWarning ("FitBit Api Request Error: " + errorInfo);

        if (!TryRefreshToken ()) {
            FailLogin (400);
        }
    }

    #endregion

    #region API Calls

    private void RequestActivityDataForToday(OnRequestFinishedDelegate callback) {

        // Requests today's step counts in 15-minute intervals.
        string url = this.BaseApiURL + "/1/user/-/activities/steps/date/today/1d/15min.json";

        this.FitBitApiRequest (url, callback, HTTPMethods.Get);

    }

    private void RequestHistoricalActivityData(OnRequestFinishedDelegate callback, string startDate, string endDate) {

        // Requests daily step totals for each date from startDate to endDate.
        string url = this.BaseApiURL + "/1/user/-/activities/steps/date/" + startDate + "/" + endDate + ".json";

        this.FitBitApiRequest (url, callback, HTTPMethods.Get);

    }


    private void RequestHourlyHistoricalActivityData(OnRequestFinishedDelegate callback) {

        // DateIterator picks the day: 0 is today, 1 is yesterday, and so on.
        string date = DateTime.Now.AddDays (-this.DateIterator).ToString ("yyyy-MM-dd");

        string url = this.BaseApiURL + "/1/user/-/activities/steps/date/" + date + "/1d/15min.json";

        this.FitBitApiRequest (url, callback, HTTPMethods.Get);

    }

    private void RequestAllHistoricalData(OnRequestFinishedDelegate callback) {

        // The request covers daily totals for the last two years, up to today.
        string startDate = DateTime.Now.AddYears (-2).ToString ("yyyy-MM-dd");
        string endDate = DateTime.Now.ToString ("yyyy-MM-dd");

        string url = this.BaseApiURL + "/1/user/-/activities/steps/date/" + startDate + "/" + endDate + ".json";

        this.FitBitApiRequest (url, callback, HTTPMethods.Get);


    }

    /// <summary>
    /// Sums every dataset value into today's total. Example: values 12, 0 and 40 give 52 steps.
    /// Points without a value are skipped. The event fires with 0 when the dataset key is present
    /// but is not a list.
    /// </summary>
    private void OnRequestActivityCallback(HTTPRequest request, HTTPResponse response) {

        // A request that got no answer (a timeout, a dropped connection) is handled as an error.
        if (response == null || response.DataAsText.Contains ("error")) {

            Debug.LogWarning ("Error in Request Activity Callback: " + response?.DataAsText);
            ErrorHandler (response?.DataAsText);
            return;
        }
        var dataDict = Json.Deserialize (response.DataAsText) as Dictionary<string, object>;

        if (dataDict != null) {

            if (dataDict.ContainsKey ("activities-steps-intraday")) {

                var stepData = dataDict ["activities-steps-intraday"] as Dictionary<string, object>;

                if (stepData != null) {

                    if (stepData.ContainsKey ("dataset")) {

                        List<object> dataset = stepData ["dataset"] as List<object>;

                        int steps = 0;

                        if (dataset != null) {

                            foreach (Dictionary<string, object> datapoint in dataset) {

                                if (datapoint.ContainsKey ("value") && datapoint ["value"] != null) {

                                    int stepValue = Convert.ToInt32 (datapoint ["value"]);
                                    steps += stepValue;
                                }
                            }
                        }

                        this.OnDataFetchComplete (new TrackerEventArgs (steps, this.TrackingType));           
                    }

                }

            }


        }

    }


    // Request callbacks 
    // This should update the HistoricalDataSet which has the data in 15 minsute chunks
    private void OnHourlyHistoricalActivityCallback(HTTPRequest request, HTTPResponse response) {

        if (response == null || response.DataAsText.Contains ("error")) {

            Debug.LogWarning ("Error is Hourly History Request: " + response?.DataAsText);
            ErrorHandler (response?.DataAsText);
            return;
        }


        // Must match the date of the request, so it is computed before DateIterator is incremented
        // below.
        string dateString = DateTime.Now.AddDays(-DateIterator).ToString("yyyy-MM-dd");

        var dataDict = Json.Deserialize (response.DataAsText) as Dictionary<string, object>;

        if (dataDict != null) {

            if (dataDict.ContainsKey ("activities-steps-intraday")) {

                var stepData = dataDict ["activities-steps-intraday"] as Dictionary<string, object>;

                if (stepData != null) {

                    if (stepData.ContainsKey ("dataset")) {

                        List<object> dataset = stepData ["dataset"] as List<object>;

                        foreach (Dictionary<string, object> datapoint in dataset) {

                            Dictionary<string, object> newdataPoint = new Dictionary<string, object>();
                            string time = datapoint["time"] as string;

                            // The API gives only the time of day for each point, so the requested
                            // date is put in front of it.
                            newdataPoint ["dateTime"] = dateString + " " + time;
                            newdataPoint ["value"] = Convert.ToInt32(datapoint["value"]);

                            HistoricalData.Add(newdataPoint);
                        }

                        // Each reply requests the next older day until DateIterator reaches
                        // WeekGraphDisplayCutoff. It then asks for daily totals from
                        // numDaysHistory days ago to the cutoff day. Example: a cutoff of 7 and 30
                        // days give intraday requests for offsets 0 to 6, then totals from 30 to 7
                        // days back.
                        this.DateIterator++;

                        if (this.DateIterator < SA_Singleton<TrackingServiceController>.instance.WeekGraphDisplayCutoff) {

                            RequestHourlyHistoricalActivityData (new OnRequestFinishedDelegate (this.OnHourlyHistoricalActivityCallback));

                        } else {

                            this.RequestHistoricalActivityData (new OnRequestFinishedDelegate (this.OnHistoricalActivityCallback),
                                DateTime.Now.AddDays (-numDaysHistory).ToString ("yyyy-MM-dd"),
                                DateTime.Now.AddDays (-SA_Singleton<TrackingServiceController>.instance.WeekGraphDisplayCutoff).ToString ("yyyy-MM-dd"));
                        }
                        
                    }

                }

            }

        }

    }

    private void OnHistoricalActivityCallback(HTTPRequest request, HTTPResponse response) {

        if (response == null || response.DataAsText.Contains ("error")) {

            Debug.LogWarning ("Error in Historical Request: " + response?.DataAsText);
            ErrorHandler (response?.DataAsText);
            return;
        }


        var dataDict = Json.Deserialize (response.DataAsText) as Dictionary<string, object>;

        if (dataDict != null) {

            if (dataDict.ContainsKey ("activities-steps")) {

                // Daily totals are appended after the intraday points, and the combined list is
                // sent.
                HistoricalData.AddRange(dataDict ["activities-steps"] as List<object>);

                if (HistoricalData != null) {

                    this.OnHistoryDataFetchComplete(new TrackerHistoryEventArgs(HistoricalData, this.TrackingType));
                }

            }

        }

    }


    /// <summary>
    /// Handles the two-year request that QueryHistoricalData makes for numDaysBack -1. The daily
    /// list goes to OnAllTimeDataFetchComplete without touching HistoricalData.
    /// </summary>
    private void OnAllActivityCallback(HTTPRequest request, HTTPResponse response) {

        if (response == null || response.DataAsText.Contains ("error")) {

            Debug.LogWarning ("Error in Activity Request: " + response?.DataAsText);
            ErrorHandler (response?.DataAsText);
            return;
        }

        Debug.Log (response.DataAsText);
        var dataDict = Json.Deserialize (response.DataAsText) as Dictionary<string, object>;

        if (dataDict != null) {

            if (dataDict.ContainsKey ("activities-steps")) {

                var stepData = dataDict ["activities-steps"] as List<object>;

                if (stepData != null) {

                    this.OnAllTimeDataFetchComplete (new TrackerHistoryEventArgs (stepData, this.TrackingType));

                }

            }

        }

    }
        

    #endregion

    // Take the data and put it into the historical activity dictionary
    public void PhysicalActivityHistoryCallback(List<object> activities) {

        // Merges daily entries into HistoricalActivityData by adding each value to the existing
        // key with the same day of month, so a date moved by ToLocalTime still lands on a seeded
        // day. Example: a key for the 12th holding 300 plus an entry of "250" on the 12th gives
        // 550. Each value must be a numeric string for int.Parse.
        foreach (object activity in activities) {

            Dictionary<string, object> detail = activity as Dictionary<string, object>;

            if (detail != null) {

                if (detail.ContainsKey ("value")) {

                    string dateString = detail ["dateTime"] as string;

                    DateTime time = Convert.ToDateTime (dateString).ToLocalTime ();

                    DateTime date = new DateTime (time.Year, time.Month, time.Day, 0, 0, 0, 0);

                    int count = 0;

                    // Since GMT to PST could add new hours
                    foreach (DateTime key in this.HistoricalActivityData.Keys) {

                        if (key.Day == time.Day) {

                            date = key;

                            count = Mathf.Max (0, HistoricalActivityData [date]);

                        }

                    }

                    count += int.Parse (detail ["value"] as string);

                    // A count is stored only when its day of month is at most 4 below today's.
                    if (DateTime.Now.Day - time.Day <= 4) {

                        HistoricalActivityData [date] = count;   
                    }

                }
                    
            }

        }
    }



    /// <summary>
    /// Each loop sends one request, then waits pollingTime seconds. IsPolling is true during the
    /// request and the wait, then reset. Types other than step send nothing but keep looping.
    /// </summary>
    IEnumerator PollForActivityData(int pollingTime = 5) {

        while (KeepPolling) {

            IsPolling = true;

            string startTime = GetBeginningOfDay (0);

            Debug.Log ("Fetching activities since: " + startTime);

            switch (this.TrackingType) {

                case TrackingTypeEnum.step:
                    RequestActivityDataForToday (new OnRequestFinishedDelegate (this.OnRequestActivityCallback));
                    break;

                default:
                    break;
            }



            yield return new WaitForSeconds (pollingTime);

            IsPolling = false;

        }
    }

    /// <summary>
    /// Seeds HistoricalActivityData with a zero at midnight for each of the numDaysBack days before
    /// today, today excluded. Example: 4 gives keys for 4, 3, 2 and 1 days ago. With -1 the loop
    /// adds nothing and the two-year daily request is made. Any other value restarts the intraday
    /// chain from today with an empty HistoricalData.
    /// </summary>
    private void QueryHistoricalData(TrackingTypeEnum type, int numDaysBack = 4) {


        this.HistoricalActivityData = new SortedDictionary<DateTime, int> ();

        for (int i = numDaysBack; i > 0; i--) {

            DateTime date = DateTime.Now.AddDays (-i);

            this.HistoricalActivityData.Add (new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, 0), 0);
        }


        if (numDaysBack == -1) {

            this.RequestAllHistoricalData (new OnRequestFinishedDelegate (this.OnAllActivityCallback));

        } else {

            DateIterator = 0;
            HistoricalData.Clear();
            RequestHourlyHistoricalActivityData(new OnRequestFinishedDelegate(this.OnHourlyHistoricalActivityCallback));
        }

    }


    static int testSteps = 0;

    /// <summary>
    /// Day offset of the next intraday request in the history chain, reset to 0 by
    /// QueryHistoricalData.
    /// </summary>
    int DateIterator = 0;

}
