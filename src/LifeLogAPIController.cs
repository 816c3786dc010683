/*
 * Signs the user in to a remote activity service and reads their data. Sign-in is OAuth: a stored
 * refresh token is tried first, otherwise an embedded web view shows the authorization page and
 * the code from its redirect is exchanged for tokens, which are kept with their expiry in
 * PlayerPrefs. Requests run as coroutines on a shared MonoBehaviour with a bearer header. Activity
 * results go to callbacks that total steps, book-reading minutes or photo counts, either for today
 * (once or polled) or per day into HistoricalActivityData. Static fetchingToken and
 * shouldCallLoginAfterFail coordinate token requests, and outcomes leave through inherited events.
 */
using Facebook.MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LifeLogAPIController : BaseDataController 
{
    /// <summary>
    /// Receives the parsed "result" array of an activities response; every totalling and history
    /// callback below has this shape.
    /// </summary>
    public delegate void ActivityFetchCallback(List<object> activities = null);

    /// <summary>
    /// PlayerPrefs keys. The expiry is written by HandleTokenSuccess as a UTC string ending in Z
    /// and parsed back by GetTokenIfValid.
    /// </summary>
    const string TOKEN_KEY = "LifelogAccessToken";
    const string REFRESH_TOKEN_KEY = "LifelogRefreshToken";
    const string TOKEN_EXPIRE = "LifelogTokenExpiration";
    const string LAST_ACTIVITY_QUERY_KEY = "LastActivityQuery";
    /// <summary>
    /// Holds the processedActivities set as one comma-joined string, and the constructor splits it
    /// back on commas, so an id containing a comma would come back as two.
    /// </summary>
    const string PROCESSED_ACTIVITIES_KEY = "ProcessedActivities";

    private static string BASE_URL_PROD = "https://platform.lifelog.sonymobile.com/";

    /// <summary>
    /// Authorization page the web view opens; its query string carries the client id and asks for
    /// profile and activity read scopes.
    /// </summary>
    private static string LIFELOG_AUTH_COMPONENT = "oauth/2/authorize?client_id=YOUR_LIFELOG_CLIENT_ID&scope=lifelog.profile.read%20lifelog.activities.read";
    private static string LIFELOG_TOKEN_COMPONENT = "oauth/2/token";
    private static string LIFELOG_REFRESH_TOKEN_COMPONENT = "oauth/2/refresh_token";

    /// <summary>
    /// Full URLs built by the constructor from BASE_URL_PROD plus a path component; they are
    /// static, so each new instance reassigns the same values.
    /// </summary>
    private static string LIFELOG_AUTH_URL;
    private static string LIFELOG_TOKEN_URL;
    private static string LIFELOG_REFRESH_TOKEN_URL;

    private static string LIFELOG_CLIENT_ID_PROD = "YOUR_LIFELOG_CLIENT_ID";
    private static string LIFELOG_SECRET_PROD = "YOUR_LIFELOG_CLIENT_SECRET";

    private static string LIFELOG_CLIENT_ID;
    private static string LIFELOG_SECRET;

    private static string LIFELOG_USER_COMPONENT = "v1/users/me";
    private static string LIFELOG_ACTIVITIES_COMPONENT = "v1/users/me/activities";

    private static string LIFELOG_USER_URL;
    private static string LIFELOG_ACTIVITIES_URL;

    public UniWebView WebView;
    /// <summary>
    /// Current bearer token. GetTokenIfValid sets it to null when nothing valid is stored,
    /// InvalidateToken sets it to empty, and RequestActivityData stops only on null.
    /// </summary>
    private string AccessToken = string.Empty;
    private string RefreshToken = string.Empty;
    public Dictionary<string, object> LifeLogUserInfo = new Dictionary<string, object>();
    public Dictionary<string, object> LifeLogAuthData = new Dictionary<string, object>();
    public Dictionary<string, object> LifeLogActivityData = new Dictionary<string, object>();


    /// <summary>
    /// Filled only by RequestActivityData runs that have no callback, each adding its whole result
    /// list as one element.
    /// </summary>
    public List<object> SavedActivityList = new List<object>();

    /// <summary>
    /// Activity ids loaded from PlayerPrefs in the constructor and written back by
    /// SaveProcessedActivitiesList.
    /// </summary>
    private HashSet<string> processedActivities = new HashSet<string>();

    /// <summary>
    /// The days back the last history query asked for; older activities are not counted.
    /// </summary>
    private int numDaysHistory;

    // Use this for initialization
    public LifeLogAPIController()
        : base()
    {
        // Each URL is the base address joined to its path, so every path component must not start
        // with a slash.
        LIFELOG_AUTH_URL = BASE_URL_PROD + LIFELOG_AUTH_COMPONENT;
        LIFELOG_TOKEN_URL = BASE_URL_PROD + LIFELOG_TOKEN_COMPONENT;
        LIFELOG_REFRESH_TOKEN_URL = BASE_URL_PROD + LIFELOG_REFRESH_TOKEN_COMPONENT;

        LIFELOG_CLIENT_ID = LIFELOG_CLIENT_ID_PROD;
        LIFELOG_SECRET = LIFELOG_SECRET_PROD;

        LIFELOG_USER_URL = BASE_URL_PROD + LIFELOG_USER_COMPONENT;

        LIFELOG_ACTIVITIES_URL = BASE_URL_PROD + LIFELOG_ACTIVITIES_COMPONENT;

        // Reading the stored token here already has effects: an expired one is deleted and a login
        // failure is raised during construction, and a refresh follows only if
        // shouldCallLoginAfterFail is already set.
        AccessToken = GetTokenIfValid(true);

        if (PlayerPrefs.HasKey(PROCESSED_ACTIVITIES_KEY))
        {
            string serializedString = PlayerPrefs.GetString(PROCESSED_ACTIVITIES_KEY);
            // Split on commas; an empty stored string gives a single empty id in the set.
            var storedKeys = new List<string>(serializedString.Split(','));
            foreach (var key in storedKeys)
            {
                processedActivities.Add(key);
            }
        }
    }

    public override TrackingTypeEnum TrackingCapabilities
    {
        get
        {
            // Five flags are advertised, but QueryForTrackingData tells apart only reading and
            // photo, so calorie and sleep queries report a step total.
            return TrackingTypeEnum.step | TrackingTypeEnum.reading | TrackingTypeEnum.calorie |
            TrackingTypeEnum.sleep | TrackingTypeEnum.photo;
        }
    }

    /// <summary>
    /// Login to LifeLog
    /// </summary>
    public override void Login()
    {
        // A stored refresh token is tried first, and a failed refresh opens the sign-in page
        // because shouldCallLoginAfterFail is set; without one the sign-in page opens at once.
        if( PlayerPrefs.HasKey(REFRESH_TOKEN_KEY))
        {
            shouldCallLoginAfterFail = true;
            TryRefreshToken();
        }
        else
        {
            StartLifeLogAuthProcess();
        }
    }

    public override void QueryForUserData()
    {
        // Uses whatever AccessToken is held without checking expiry; the profile lands in
        // LifeLogUserInfo rather than in an event.
        GlobalDispatcher.SharedMonoBehavior.StartCoroutine(RequestUserData());
    }

    public override void QueryForTrackingData(TrackingTypeEnum type)
    {
        // An empty endTime leaves end_time out of the query, so the range starts at
        // GetBeginningOfDay() with no upper bound sent.
        string endTime = string.Empty;
        string startTime = GetBeginningOfDay();
        ActivityFetchCallback callback = PhysicalActivityFetchCallback;
        string activityType = string.Empty;
        // Reading and photos are asked for and totalled as a poll of that type does; any other
        // type sums steps.
        if (type == TrackingTypeEnum.reading)
        {
            callback = ReadingActivityFetchCallback;
            activityType = "application";
        }
        else if (type == TrackingTypeEnum.photo)
        {
            callback = PhotoActivityFetchCallback;
            activityType = "camera";
        }
        GlobalDispatcher.SharedMonoBehavior.StartCoroutine(RequestActivityData(startTime, endTime, activityType, true, callback));
    }

     public override void QueryForHistoricalTrackingData(TrackingTypeEnum type, int numDays)
    {
        // numDays is always passed, so QueryHistoricalData's default of four days applies only to
        // direct calls.
        QueryHistoricalData(type, numDays); 
    }


    public override void StartPollingForTrackingData(TrackingTypeEnum type, int updateTime)
    {
        // Queued onto the main thread so StartCoroutine runs there; KeepPolling is set before the
        // coroutine starts so the loop's first test passes.
        ParseProcessQueue.QueueOnMainThread(() =>
        {
            KeepPolling = true;
            TrackingType = type;
            GlobalDispatcher.SharedMonoBehavior.StartCoroutine(PollForActivityData(updateTime));
        });
    }

    public override void StopPolling()
    {
        // Only clears flags: the running loop sees KeepPolling on its next wake-up, up to one
        // polling interval later, and requests already started still finish and report.
        KeepPolling = false;
        IsPolling = false;
    }

    public override bool IsLoggedIn()
    {
        // False when no unexpired token is stored; an expired one is also deleted and a login
        // failure raised, and a refresh starts if a Login refresh is pending.
        return GetTokenIfValid(false) != null; 
    }
    public override Sprite GetIcon()
    {
        return Resources.Load<Sprite>("LifelogIcon");
    }

    private void SaveProcessedActivitiesList()
    {
        string[] keyList = new string[processedActivities.Count];
        processedActivities.CopyTo(keyList);
        // Ids come out in the set's enumeration order, which need not match insertion order.
        string serializedString = string.Join(",", keyList);
        PlayerPrefs.SetString(PROCESSED_ACTIVITIES_KEY, serializedString);
    }

    private string GetTimeOfLastActivityQuery()
    {
        // Defaults to exactly 24 hours before now in UTC, in the same format as the stored expiry,
        // e.g. 14:00 UTC gives the previous day's 14:00:00.000Z.
        string timeString = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        if( PlayerPrefs.HasKey(LAST_ACTIVITY_QUERY_KEY))
        {
            timeString = PlayerPrefs.GetString(LAST_ACTIVITY_QUERY_KEY);
        }
        return timeString;
    }

    private string GetTokenIfValid(bool tryRefresh = false)
    {
        string token = null;

        if( PlayerPrefs.HasKey(TOKEN_EXPIRE) )
        {
            // Convert.ToDateTime turns the stored string ending in Z into local time, which is
            // then compared with DateTime.Now.
            DateTime expirationDate = Convert.ToDateTime(PlayerPrefs.GetString(TOKEN_EXPIRE));

            if( PlayerPrefs.HasKey(TOKEN_KEY))
            {
                if( expirationDate > DateTime.Now )
                {
                    token = PlayerPrefs.GetString(TOKEN_KEY);
                }
                else
                {
                    // On expiry only the access token is deleted and OnLoginFailed is raised with
                    // code 0; the refresh token and expiry keys stay stored.
                    InvalidateToken(0, "InvalidToken");
                    Debug.LogWarning("Token has expired, fetch a new one");
                }
            }
        }

        // Also overwrites the field, so callers that ignore the return value still see null.
        AccessToken = token; 

        if( AccessToken == null)
        {
            // Only while a Login-started refresh is pending does a missing token start another
            // refresh; GetRefreshToken drops it if one is already in flight.
            if (shouldCallLoginAfterFail)
            {
                TryRefreshToken();
            }
        }

        return token; 
    }

    private void HandleError(WWW request)
    {
        string error  = request.error;
        Debug.LogWarning("request to url: "+request.url + " generated error: " + error);
        // Every request error ends in OnLoggedOut; the stored token is dropped first, reported as
        // code 401, only when the error text contains 401 or 404.
        if (error.Contains("401") || error.Contains("404"))
        {
            InvalidateToken(401, request.error);
        }
        OnLoggedOut();
    }

    private void InvalidateToken(int errorCode = 0, string message = "")
    {
        // The refresh token stays stored, so Login can still try it after this.
        AccessToken = string.Empty;
        PlayerPrefs.DeleteKey(TOKEN_KEY);

        TrackerFailureArgs args = new TrackerFailureArgs(errorCode, message); 
        OnLoginFailed(args); 
    }

    private void TryRefreshToken()
    {
        if (PlayerPrefs.HasKey(REFRESH_TOKEN_KEY))
        {
            // Refresh token if there is one.
            RefreshToken = PlayerPrefs.GetString(REFRESH_TOKEN_KEY);
            RequestAuthTokenWithRefreshToken(RefreshToken);
        }
    }

    /// <summary>
    /// Static, so the guard and the flag are shared by every instance rather than held per
    /// controller.
    /// </summary>
    static bool fetchingToken = false;
    /// <summary>
    /// Set by Login before a refresh and cleared when the web sign-in starts or a failed refresh
    /// reopens it, so one Login opens the sign-in page at most once after a failed refresh.
    /// </summary>
    static bool shouldCallLoginAfterFail = false;


    // Assumes user has already logged in
    public void StartFetchLifeLogUserData()
    {
        // An expired stored token is deleted here, which raises a login failure before the sign-in
        // page opens.
        string token = GetTokenIfValid(true);
        if (token != null)
        {
            GlobalDispatcher.SharedMonoBehavior.StartCoroutine(RequestUserData());
        }
        else
        {
            // Start LifeLog process from scratch
            StartLifeLogAuthProcess();
        }
    }

    public void StartLifeLogAuthProcess()
    {
        // Cleared so token failures during this sign-in do not start a refresh or another sign-in.
        shouldCallLoginAfterFail = false;

        //**************************
        // Create game object
        GameObject webViewContainer = new GameObject();

        //**************************
        // Add UniWebView Component
        WebView = webViewContainer.AddComponent<UniWebView>();

        // Use insets to leave room at the top of the screen.
        WebView.insets = new UniWebViewEdgeInsets(Mathf.RoundToInt(Screen.height * 0.1f) - 5, 0, 0, 0);

        // Both load handlers look for the authorization code: OnLoadBegin as the redirect starts
        // loading, OnLoadComplete once a load ends, whether it succeeded or failed.
        WebView.url = LIFELOG_AUTH_URL;
        WebView.OnLoadComplete += OnLoadComplete;
        WebView.OnLoadBegin += OnLoadBegin;
        WebView.Load();

        WebView.Show();

        //**************************
        // Instantiate UI prefab needed for the web view.
        GameObject frameForWebView = Instantiate(Resources.Load("UniWebViewPrefab")) as GameObject;

        // Parented to the web view's object, with true keeping the frame's world position.
        frameForWebView.transform.SetParent(webViewContainer.transform, true);
    }

    private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        // A failed load counts as an error only when no code was found, so a redirect whose page
        // fails to load still completes sign-in.
        bool codesFound = CheckForTehCodez(webView.currentUrl);
        if (!success && !codesFound)
        {
            WebView.Hide();
            Debug.LogWarning("Something wrong in webview loading: " + errorMessage + " URL: " + webView.currentUrl);
            InvalidateToken(0, errorMessage);
        }
    }

    private void OnLoadBegin(UniWebView webView, string loadingUrl)
    {
        CheckForTehCodez(loadingUrl);
    }

    private bool CheckForTehCodez(string url)
    {
        // Only URLs on the redirect host that carry an "&code=" parameter are acted on.
        if (url.Contains("oauth-redirect.example"))
        {
            int index = url.IndexOf("&code=");
            if (index >= 0)
            {
                WebView.Hide();
                // Takes everything after the six characters of "&code=" to the end of the URL,
                // e.g. "...&code=abc" gives "abc".
                string code = url.Substring(index + 6);
                // Both load handlers can reach this for the same URL; a second GetToken started
                // while the first is in flight exits at the fetchingToken check.
                RequestAuthToken(code);
                return true;
            }
        }
        return false;
    }

    private void RequestAuthToken(string code)
    {
        string authUrl = LIFELOG_TOKEN_URL;
        WWWForm form = new WWWForm();

        // Exchanges the one-time code at the token endpoint; HandleTokenSuccess stores what comes
        // back.
        form.AddField("grant_type", "authorization_code");
        form.AddField("client_id", LIFELOG_CLIENT_ID);
        form.AddField("client_secret", LIFELOG_SECRET);
        form.AddField("code", code);

        GlobalDispatcher.SharedMonoBehavior.StartCoroutine(GetToken(authUrl, form));
    }

    private void RequestAuthTokenWithRefreshToken(string refreshToken)
    {
        string authUrl = LIFELOG_REFRESH_TOKEN_URL;
        WWWForm form = new WWWForm();

        // Same exchange as RequestAuthToken, but with the stored refresh token sent to the refresh
        // endpoint.
        form.AddField("grant_type", "refresh_token");
        form.AddField("client_id", LIFELOG_CLIENT_ID);
        form.AddField("client_secret", LIFELOG_SECRET);
        form.AddField("refresh_token", refreshToken);

        GlobalDispatcher.SharedMonoBehavior.StartCoroutine(GetRefreshToken(authUrl, form));
    }

    private IEnumerator GetToken(string authUrl, WWWForm form)
    {
        // One token request at a time across all instances; a call made while one is pending is
        // dropped, not queued.
        if (fetchingToken)
        {
            yield break;
        }
        fetchingToken = true;

        WWW TokenRequest = new WWW(authUrl, form);

        // Wait for request to complete
        yield return TokenRequest;

        // Cleared before the outcome is handled, so a refresh started from the error or success
        // path is not blocked.
        fetchingToken = false;

        if (TokenRequest.error != null)
        {
            HandleError(TokenRequest);
            yield break;
        }

        HandleTokenSuccess(TokenRequest);
    }


    private IEnumerator GetRefreshToken(string authUrl, WWWForm form)
    {
        if (fetchingToken)
        {
            yield break;
        }
        fetchingToken = true;

        Debug.Log(authUrl);
        WWW TokenRequest = new WWW(authUrl, form);

        // Wait for request to complete
        yield return TokenRequest;

        fetchingToken = false;

        if (TokenRequest.error != null)
        {
            // A refresh that Login started falls back to the web sign-in, and clearing the flag
            // first keeps that from repeating; HandleError still runs afterwards and raises
            // OnLoggedOut.
            if (shouldCallLoginAfterFail)
            {
                shouldCallLoginAfterFail = false;
                StartLifeLogAuthProcess();
            }
            HandleError(TokenRequest);
            yield break;
        }

        HandleTokenSuccess(TokenRequest);
    }

    private void HandleTokenSuccess(WWW TokenRequest)
    {
        // The response must be a JSON object; without "access_token" nothing is stored and no
        // event is raised.
        LifeLogAuthData = Json.Deserialize(TokenRequest.text) as Dictionary<string, object>;
        if (LifeLogAuthData.ContainsKey("access_token"))
        {
            AccessToken = LifeLogAuthData["access_token"] as string;
            // The refresh token is stored as returned; if the response omits it, the one held is
            // kept.
            RefreshToken = LifeLogAuthData.ContainsKey("refresh_token") ? LifeLogAuthData["refresh_token"] as string : RefreshToken;

            // expires_in must be present whenever access_token is and is read as seconds, e.g.
            // 3600 stores an expiry one hour after now in UTC.
            int expiresIn = int.Parse(LifeLogAuthData["expires_in"].ToString());

            //***************************
            // Close webview that was used to authenticate user (none when a refresh signed in).
            if (WebView != null)
            {
                WebView.Hide();
            }

            PlayerPrefs.SetString(TOKEN_KEY, AccessToken);
            // Stored even when empty, so from then on Login takes the refresh path because the key
            // exists.
            PlayerPrefs.SetString(REFRESH_TOKEN_KEY, RefreshToken);
            PlayerPrefs.SetString(TOKEN_EXPIRE, DateTime.UtcNow.AddSeconds(expiresIn).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));

            OnLoginComplete();
        }
    }

    private IEnumerator RequestUserData()
    {
        string BaseUrl = LIFELOG_USER_URL;

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Authorization"] = "Bearer " + AccessToken;

        WWW UserRequest = new WWW(BaseUrl, null, headers);

        // Wait for request to complete
        yield return UserRequest;

        if (UserRequest.error != null)
        {
            HandleError(UserRequest);
            yield break;
        }

        Dictionary<string, object> results = Json.Deserialize(UserRequest.text) as Dictionary<string, object>;
        // Only the first element of "result" is kept as the user's profile.
        List<object> resultArray = results["result"] as List<object>;
        LifeLogUserInfo = resultArray[0] as Dictionary<string, object>;
    }


    private IEnumerator RequestActivityData(string startTime = "", string endTime = "", string type = "",
                                            bool processAllEvents = false, ActivityFetchCallback callback = null)
    {
        string BaseUrl = LIFELOG_ACTIVITIES_URL;

        string Arguments = string.Empty;

        // The token is checked before every request, and a missing or expired one ends the
        // coroutine without calling the callback.
        AccessToken = GetTokenIfValid(true); 

        if( AccessToken == null)
        {
            yield break; 
        }

        // Parameters are appended in start, end, type order and joined with "&", e.g. a start S
        // with type camera gives "?start_time=S&type=camera".
        if (startTime != string.Empty)
        {
            if(Arguments != string.Empty)
            {
                Arguments += "&";
            }
            Arguments = Arguments + "start_time=" + startTime;
        }

        if (endTime != string.Empty)
        {
            if (Arguments != string.Empty)
            {
                Arguments += "&";
            }
            Arguments = Arguments + "end_time=" + endTime;
        }

        if (type != string.Empty)
        {
            if (Arguments != string.Empty)
            {
                Arguments += "&";
            }
            Arguments = Arguments + "type=" + type;
        }

        if (Arguments != string.Empty)
        {
            BaseUrl = BaseUrl + "?" + Arguments;
        }

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["Authorization"] = "Bearer " + AccessToken;

        WWW ActivityRequest = new WWW(BaseUrl, null, headers);

        // Wait for request to complete
        yield return ActivityRequest;

        if (ActivityRequest.error != null)
        {
            // A refresh is tried so later requests can succeed, but this request is not retried
            // and HandleError still logs the user out.
            TryRefreshToken();  // See if is an expired token
            HandleError(ActivityRequest);
            yield break;
        }

        Dictionary<string, object> body = Json.Deserialize(ActivityRequest.text) as Dictionary<string, object>;
        // A body without "result", or whose result is not a list, ends the coroutine without any
        // callback or event.
        if (body.ContainsKey("result"))
        {
            List<object> activities = body["result"] as List<object>;
            if( activities != null)
            {
                if(callback != null)
                {
                    callback(activities);
                }
                else
                {
                    // With no callback the whole list is added as a single element, not item by
                    // item.
                    SavedActivityList.Add(activities);
                }
            }
        }
    }

    private IEnumerator PollForActivityData(int pollingTime = 5)
    {
        // Each pass starts a request and then waits pollingTime seconds, so a new request goes out
        // each interval whether or not the previous one has returned; other tracking types only
        // wait.
        while (KeepPolling == true)
        {
            IsPolling = true;
            string endTime = string.Empty;
            string startTime = GetBeginningOfDay();
            ActivityFetchCallback callback = null;
            switch( TrackingType )
            {
                case TrackingTypeEnum.step:
                    callback = PhysicalActivityFetchCallback; 
                    GlobalDispatcher.SharedMonoBehavior.StartCoroutine(RequestActivityData(startTime, endTime, string.Empty, true, callback));
                    break;

                case TrackingTypeEnum.reading:
                    callback = ReadingActivityFetchCallback;
                    GlobalDispatcher.SharedMonoBehavior.StartCoroutine(RequestActivityData(startTime, endTime, "application", true, callback)); 
                    break; 

                case TrackingTypeEnum.photo:
                    callback = PhotoActivityFetchCallback; 
                    GlobalDispatcher.SharedMonoBehavior.StartCoroutine(RequestActivityData(startTime, endTime, "camera", true, callback));
                    break; 

                default:
                    break;
            }

            yield return new WaitForSeconds(pollingTime);
            // IsPolling is false only briefly between passes and after the loop ends.
            IsPolling = false;
        }
    }

    /// <summary>
    /// Adds every number in each activity's details.steps list over all activities, e.g. walks with
    /// [120, 80] and [50] report 250; activities missing id, type or details are skipped.
    /// </summary>
    public void PhysicalActivityFetchCallback(List<object> activities)
    {
        int steps = 0; 
        foreach (var obj in activities)
        {
            Dictionary<string, object > ActivityObj = obj as Dictionary<string, object>;
            if ( ActivityObj != null )
            {
                if( ActivityObj.ContainsKey("id") && ActivityObj.ContainsKey("type") && ActivityObj.ContainsKey("details") )
                {
                    var details = ActivityObj["details"] as Dictionary<string, object>;
                    if (details.ContainsKey("steps"))
                    {
                        var stepArray = details["steps"] as IEnumerable<object>;
                        if( stepArray != null)
                        {
                            foreach (var step in stepArray)
                            {
                                // Each step entry must parse as an int.
                                var stepInt = int.Parse(step.ToString());
                                steps += stepInt; 
                            }
                        }
                    }
                }
            }
        }

        // Send out our pedometer event with nested TrackerEventArgs
        OnDataFetchComplete(new TrackerEventArgs(steps, TrackingType));
        // Kept so the last reported total can be read after the event.
        lastTrackingValue = steps;
    }

    /// <summary>
    /// Adds endTime minus startTime in minutes for activities whose subtype is books, e.g.
    /// 10:00–10:25 and 21:00–21:40 give 65; the total is rounded once, at the end.
    /// </summary>
    public void ReadingActivityFetchCallback(List<object> activities)
    {
        double totalInterval = 0.0;
        foreach (var obj in activities)
        {
            Dictionary<string, object> ActivityObj = obj as Dictionary<string, object>;
            if (ActivityObj != null)
            {
                if (ActivityObj.ContainsKey("id") && ActivityObj.ContainsKey("type") && ActivityObj.ContainsKey("subtype"))
                {
                    if ((ActivityObj["subtype"] as string) == "books")
                    {
                        var startTimeString = ActivityObj["startTime"] as string;
                        var endTimeString = ActivityObj["endTime"] as string;
                        var startTime = Convert.ToDateTime(startTimeString);
                        var endTime = Convert.ToDateTime(endTimeString);

                        var elapsedTime = endTime - startTime;
                        double intervalMinutes = elapsedTime.TotalMinutes;
                        totalInterval += intervalMinutes;
                    }
                }
            }
        }

        // Send out our reading time event with nested TrackerEventArgs
        OnDataFetchComplete(new TrackerEventArgs((int)Math.Round(totalInterval), TrackingType));
        // Same rounded value as the one just reported.
        lastTrackingValue = (int)Math.Round(totalInterval);
    }

    /// <summary>
    /// Counts the entries of details.items over all activities, e.g. items of length 3 and 2 report
    /// 5.
    /// </summary>
    public void PhotoActivityFetchCallback(List<object> activities)
    {
        int photos = 0;
        foreach (var obj in activities)
        {
            Dictionary<string, object> ActivityObj = obj as Dictionary<string, object>;
            if (ActivityObj != null)
            {
                if (ActivityObj.ContainsKey("id") && ActivityObj.ContainsKey("type") && ActivityObj.ContainsKey("details"))
                {
                    var details = ActivityObj["details"] as Dictionary<string, object>;
                    if (details.ContainsKey("items"))
                    {
                        var photoArray = details["items"] as List<object>;
                        if (photoArray != null)
                        {
                            photos += photoArray.Count; 
                        }
                    }
                }
            }
        }

        // Send out our photo count event with nested TrackerEventArgs
        OnDataFetchComplete( new TrackerEventArgs(photos, TrackingType)); 
        lastTrackingValue = photos;
    }

    private void QueryHistoricalData(TrackingTypeEnum type, int numDaysBack = 4)
    {
        // The request spans from GetBeginningOfDay(-numDaysBack) to GetEndOfDay(), and the results
        // arrive later through the chosen callback.
        string endTime    = GetEndOfDay();
        string startTime  = GetBeginningOfDay(-numDaysBack);

        // Replaced on every call, so a new history query discards the previous buckets.
        HistoricalActivityData = new SortedDictionary<DateTime, int>();
        // Kept for the reading and photo history callbacks, which drop days older than this.
        numDaysHistory = numDaysBack;

        for (int i = numDaysBack; i > 0; --i)
        {
            // One zero bucket at local midnight for each of the numDaysBack days before today,
            // e.g. 4 gives four days with today not among them.
            DateTime day = DateTime.Now.AddDays(-i);

            HistoricalActivityData.Add(new DateTime(day.Year, day.Month, day.Day, 0, 0, 0, 0), 0);
        }

        ActivityFetchCallback callback = null;
        switch (type)
        {
            case TrackingTypeEnum.step:
                callback = PhysicalActivityHistoryCallback;
                GlobalDispatcher.SharedMonoBehavior.StartCoroutine(RequestActivityData(startTime, endTime, string.Empty, true, callback));
                break;
            case TrackingTypeEnum.reading:
                callback = ReadingActivityHistoryCallback;
                GlobalDispatcher.SharedMonoBehavior.StartCoroutine(RequestActivityData(startTime, endTime, "application", true, callback));
                break;
            case TrackingTypeEnum.photo:
                callback = PhotoActivityHistoryCallback;
                GlobalDispatcher.SharedMonoBehavior.StartCoroutine(RequestActivityData(startTime, endTime, "camera", true, callback));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Reports one record per activity, with its raw startTime string and step sum, rather than
    /// per-day totals, and leaves HistoricalActivityData untouched.
    /// </summary>
    public void PhysicalActivityHistoryCallback(List<object> activities)
    {
        List<object> HistoricalDataList = new List<object>();

        foreach (var obj in activities)
        {
            Dictionary<string, object> ActivityObj = obj as Dictionary<string, object>;
            if (ActivityObj != null)
            {
                if (ActivityObj.ContainsKey("id") && ActivityObj.ContainsKey("type") && ActivityObj.ContainsKey("details"))
                {
                    int steps = 0;
                    var localDateString = ActivityObj["startTime"] as string;
                    var details = ActivityObj["details"] as Dictionary<string, object>;
                    if (details.ContainsKey("steps"))
                    {
                        var stepArray = details["steps"] as IEnumerable<object>;
                        if (stepArray != null)
                        {
                            foreach (var step in stepArray)
                            {
                                steps += int.Parse(step.ToString());
                            }
                        }
                        // Add data as a dictionary to be compliant with other trackers.
                        var stepsItem = new Dictionary<string, object>() { { "dateTime", localDateString }, { "value", steps }};
                        // Activities without details.steps produce no record, while one whose
                        // steps is not a list records 0.
                        HistoricalDataList.Add(stepsItem);
                    }
                }
            }
        }

        OnHistoryDataFetchComplete(new TrackerHistoryEventArgs(HistoricalDataList, TrackingType));
    }

    public void ReadingActivityHistoryCallback(List<object> activities)
    {
        foreach (var obj in activities)
        {
            Dictionary<string, object> ActivityObj = obj as Dictionary<string, object>;
            if (ActivityObj != null)
            {
                if (ActivityObj.ContainsKey("id") && ActivityObj.ContainsKey("type") && ActivityObj.ContainsKey("subtype"))
                {
                    if ((ActivityObj["subtype"] as string) == "books")
                    {
                        var startTimeString = ActivityObj["startTime"] as string;
                        var endTimeString = ActivityObj["endTime"] as string;
                        var startTime = Convert.ToDateTime(startTimeString);
                        var endTime = Convert.ToDateTime(endTimeString);
                        var day = new DateTime(startTime.Year, startTime.Month, startTime.Day, 0, 0, 0, 0);
                        int timeSoFar = 0; 
                        // A bucket is matched by day of month alone; if several match, the last in
                        // date order wins, and if none match, the activity's own midnight is used.
                        foreach( DateTime key in HistoricalActivityData.Keys)
                        {
                            if( key.Day == startTime.Day )
                            {
                                day = key;
                                timeSoFar = HistoricalActivityData[day]; 
                            }
                        }

                        var elapsedTime = endTime - startTime;
                        double intervalMinutes = elapsedTime.TotalMinutes;

                        // Each activity's minutes are rounded before adding, e.g. 12.4 and 12.4
                        // add up to 24, not 25.
                        timeSoFar += (int)Math.Round(intervalMinutes);

                        // Days within the range asked for are kept; an unmatched date creates a
                        // new key.
                        if( (DateTime.Today - day).Days <= numDaysHistory )
                        {
                            // E.g. with 4 days asked for, a start 4 days back is written and one 5
                            // days back is dropped, while today's activities give 0 and add a
                            // bucket for today.
                            HistoricalActivityData[day] = timeSoFar;
                        }


                    }
                }
            }
        }

        // Reported as reading whatever TrackingType holds, listing every bucket, including days
        // that stayed at zero.
        OnHistoryDataFetchComplete(new TrackerHistoryEventArgs(GetHistoricalDataList(), TrackingTypeEnum.reading));
    }

    public void PhotoActivityHistoryCallback(List<object> activities)
    {
        foreach (var obj in activities)
        {
            Dictionary<string, object> ActivityObj = obj as Dictionary<string, object>;
            if (ActivityObj != null)
            {
                if (ActivityObj.ContainsKey("id") && ActivityObj.ContainsKey("type") && ActivityObj.ContainsKey("details"))
                {

                    int photos = 0;
                    var localDateTime  = (ActivityObj["startTime"] as string);

                    // Converted to local time before the day is taken, so the bucket follows the
                    // device's local date.
                    var startDateTime  = Convert.ToDateTime(localDateTime).ToLocalTime(); 
                    var day            = new DateTime(startDateTime.Year, startDateTime.Month, startDateTime.Day, 0, 0, 0, 0);

                    int photosSoFar    = 0;

                    foreach (DateTime key in HistoricalActivityData.Keys)
                    {
                        if ( key.Day == startDateTime.Day )
                        {
                            day = key;
                            // Mathf.Max treats a negative stored count as 0 before photos are
                            // added.
                            photosSoFar = Mathf.Max(0, HistoricalActivityData[day]);
                        }
                    }

                    var details = ActivityObj["details"] as Dictionary<string, object>;
                    if (details.ContainsKey("items"))
                    {
                        var photoArray = details["items"] as List<object>;
                        if (photoArray != null)
                        {
                            photos += photoArray.Count;
                        }
                    }

                    photosSoFar = photosSoFar + photos;

                    // Same range rule as the reading history, e.g. with 4 days, photos 5 days back
                    // are not written.
                    if ((DateTime.Today - day).Days <= numDaysHistory)
                    {
                        HistoricalActivityData[day] = photosSoFar;
                    }
                }
            }
        }

        OnHistoryDataFetchComplete(new TrackerHistoryEventArgs(GetHistoricalDataList(), TrackingTypeEnum.photo));
    }

    /// <summary>
    /// The per-day buckets as history records, { "dateTime" (the day), "value" } as the other
    /// trackers report them.
    /// </summary>
    private List<object> GetHistoricalDataList()
    {
        List<object> HistoricalDataList = new List<object>();
        foreach (KeyValuePair<DateTime, int> day in HistoricalActivityData)
        {
            // After QueryHistoricalData the buckets are a SortedDictionary, so records come out
            // oldest first, each date formatted as yyyy-MM-dd.
            HistoricalDataList.Add(new Dictionary<string, object>() { { "dateTime", day.Key.ToString("yyyy-MM-dd") }, { "value", day.Value } });
        }
        return HistoricalDataList;
    }
}
