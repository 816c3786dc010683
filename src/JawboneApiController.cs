/*
 * Connects a step tracker to a remote moves API through an OAuth 2.0 authorization-code flow and
 * reports step counts through the base controller's events. Login opens the browser and subscribes
 * CheckForAuthCode to the URL-open event. The returned code is exchanged for a token, which is
 * stored with its expiry in PlayerPrefs and restored by the constructor. Every data call goes
 * through ApiRequest, which attaches the token and passes the parsed items list to a callback that
 * either totals today's steps or flattens hourly totals into history records. Polling is a
 * main-thread coroutine that repeats today's request until StopPolling clears KeepPolling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Facebook.MiniJSON;
using UnityEngine;
using BestHTTP;

/// <summary>
/// Tracker backed by the Jawbone UP web API: OAuth 2.0 code flow in the browser (the redirect comes
/// back through SharedMonoBehavior.OnOpenURL), the token kept in PlayerPrefs, and today's total and
/// hourly history read from the user's moves.
/// </summary>
public class JawboneApiController : BaseDataController
{
	const string TOKEN_KEY = "JawboneAccessToken";
	/// <summary>
	/// Holds the expiry as a round-trip "o" string, which the constructor parses back to decide
	/// whether the stored token is still usable.
	/// </summary>
	const string TOKEN_EXPIRE = "JawboneTokenExpiration";

	private string BaseApiURL = "https://jawbone.com";
	private string ClientID = "YOUR_JAWBONE_CLIENT_ID";
	private string ClientSecret = "YOUR_JAWBONE_CLIENT_SECRET";

	/// <summary>
	/// An empty value means logged out: IsLoggedIn compares against it, and FailLogin resets it.
	/// </summary>
	private string accessToken = string.Empty;

	/// <summary>
	/// A stored token that has not expired logs in without the browser.
	/// </summary>
	public JawboneApiController()
	{
		// The expiry is parsed only when a token key exists. FailLogin deletes only TOKEN_KEY, so
		// an expiry string left on its own never restores a login.
		if (PlayerPrefs.HasKey(TOKEN_KEY) && Convert.ToDateTime(PlayerPrefs.GetString(TOKEN_EXPIRE)) > DateTime.Now)
		{
			accessToken = PlayerPrefs.GetString(TOKEN_KEY);
		}
	}

	public override TrackingTypeEnum TrackingCapabilities
	{
		get { return TrackingTypeEnum.step | TrackingTypeEnum.calorie | TrackingTypeEnum.sleep; }
	}

	#region BaseDataController
	public override void Login()
	{
		if (IsLoggedIn())
		{
			OnLoginComplete();
		}
		else if (!NetworkMonitor.ConnectionAvailable)
		{
			FailLogin(400, "No Internet Connection");
		}
		else
		{
			// Removing the handler before adding it keeps exactly one subscription when Login runs
			// several times before a redirect arrives.
			SharedMonoBehavior.OnOpenURL -= CheckForAuthCode;
			SharedMonoBehavior.OnOpenURL += CheckForAuthCode;
			Application.OpenURL(BaseApiURL + "/auth/oauth2/auth?response_type=code&client_id=" + ClientID + "&scope=move_read");
		}
	}

	public override void QueryForUserData()
	{
	}

	/// <summary>
	/// The requested type is ignored; this always fetches today's step total.
	/// </summary>
	public override void QueryForTrackingData(TrackingTypeEnum type)
	{
		RequestActivityDataForToday();
	}

	public override void QueryForHistoricalTrackingData(TrackingTypeEnum type, int numDays)
	{
		// With numDays 7, start is local midnight seven days before today and end is the current
		// moment, both in Unix seconds.
		long start = new DateTimeOffset(DateTime.Today.AddDays(-numDays)).ToUnixTimeSeconds();
		long end = DateTimeOffset.Now.ToUnixTimeSeconds();
		ApiRequest("/nudge/api/v.1.1/users/@me/moves?start_time=" + start + "&end_time=" + end, OnHistoricalActivityCallback);
	}

	public override void StartPollingForTrackingData(TrackingTypeEnum type, int updateTime)
	{
		// The coroutine is started on the main thread through the queue, because StartCoroutine
		// belongs to a MonoBehaviour.
		ParseProcessQueue.QueueOnMainThread(() => {
			KeepPolling = true;
			TrackingType = type;
			GlobalDispatcher.SharedMonoBehavior.StartCoroutine(PollForActivityData(updateTime));
		});
	}

	public override void StopPolling()
	{
		// Clearing KeepPolling ends the coroutine loop only after its current wait finishes.
		KeepPolling = false;
		IsPolling = false;
	}

	public override bool IsLoggedIn()
	{
		return accessToken != string.Empty;
	}

	public override Sprite GetIcon()
	{
		return Resources.Load<Sprite>("JawboneIcon");
	}
	#endregion

	#region OAuth 2.0
	void FailLogin(int errorCode, string errorMessage)
	{
		accessToken = string.Empty;
		PlayerPrefs.DeleteKey(TOKEN_KEY);
		OnLoginFailed(new TrackerFailureArgs(errorCode, errorMessage));
	}

	/// <summary>
	/// Handles only redirect URLs naming jawbone, and stops listening once one has a query.
	/// </summary>
	void CheckForAuthCode(string url)
	{
		string[] components = url.Split('?');
		// Links that lack the service name or a query are ignored and leave the handler
		// subscribed, so unrelated deep links do not end the flow.
		if (!url.Contains("jawbone") || components.Length < 2)
		{
			return;
		}
		SharedMonoBehavior.OnOpenURL -= CheckForAuthCode;

		Dictionary<string, string> Params = GetRequestParameters(components[1]);
		if (Params.ContainsKey("code"))
		{
			HTTPRequest request = new HTTPRequest(new Uri(BaseApiURL + "/auth/oauth2/token"), HTTPMethods.Post, TokenRequestHandler);
			request.AddField("client_id", ClientID);
			request.AddField("client_secret", ClientSecret);
			request.AddField("grant_type", "authorization_code");
			request.AddField("code", Params["code"]);
			request.Send();
		}
		else
		{
			// Reports the redirect's error parameter when present, otherwise the whole URL.
			FailLogin(400, Params.ContainsKey("error") ? Params["error"] : url);
		}
	}

	/// <summary>
	/// Expects { "access_token", "expires_in" (seconds) }.
	/// </summary>
	void TokenRequestHandler(HTTPRequest request, HTTPResponse response)
	{
		// auth is null when there is no response, the status is not a success, or the body is not
		// a JSON object.
		Dictionary<string, object> auth = response != null && response.IsSuccess ? Json.Deserialize(response.DataAsText) as Dictionary<string, object> : null;
		if (auth == null || !auth.ContainsKey("access_token"))
		{
			FailLogin(response != null ? response.StatusCode : 400, response != null ? response.DataAsText : "No response");
			return;
		}

		accessToken = auth["access_token"] as string;
		// Falls back to 3600 seconds when expires_in is absent, so the stored expiry is one hour
		// from now.
		int tokenLife = auth.ContainsKey("expires_in") ? Convert.ToInt32(auth["expires_in"]) : 3600;
		PlayerPrefs.SetString(TOKEN_KEY, accessToken);
		PlayerPrefs.SetString(TOKEN_EXPIRE, DateTime.Now.AddSeconds(tokenLife).ToString("o"));
		OnLoginComplete();
	}
	#endregion

	#region API calls
	/// <summary>
	/// GET with the access token as a Bearer header; a 401 ends the login, other failures are
	/// logged and the next poll tries again.
	/// </summary>
	void ApiRequest(string path, Action<List<object>> callback)
	{
		HTTPRequest request = new HTTPRequest(new Uri(BaseApiURL + path), HTTPMethods.Get, (req, response) => {
			if (response == null || !response.IsSuccess)
			{
				Debug.LogWarning("Jawbone Api Request Error: " + (response != null ? response.StatusCode + " " + response.DataAsText : "no response"));
				// Only a 401 clears the token and reports a failed login; other errors leave the
				// login in place.
				if (response != null && response.StatusCode == 401)
				{
					FailLogin(401, response.DataAsText);
				}
				return;
			}
			Dictionary<string, object> body = Json.Deserialize(response.DataAsText) as Dictionary<string, object>;
			Dictionary<string, object> data = body != null ? body["data"] as Dictionary<string, object> : null;
			// When the body cannot be parsed, the callback gets an empty list, so today's total
			// reports 0 and the history is empty.
			callback(data != null ? data["items"] as List<object> : new List<object>());
		});
		request.SetHeader("Authorization", "Bearer " + accessToken);
		request.Send();
	}

	void RequestActivityDataForToday()
	{
		// The date parameter is the local today formatted as yyyyMMdd.
		ApiRequest("/nudge/api/v.1.1/users/@me/moves?date=" + DateTime.Today.ToString("yyyyMMdd"), OnRequestActivityCallback);
	}

	/// <summary>
	/// Today's move item carries the day's total in details.steps.
	/// </summary>
	void OnRequestActivityCallback(List<object> items)
	{
		int steps = 0;
		// Sums details.steps over every item; two items of 300 and 200 report 500.
		foreach (Dictionary<string, object> item in items)
		{
			steps += Convert.ToInt32((item["details"] as Dictionary<string, object>)["steps"]);
		}
		lastTrackingValue = steps;
		OnDataFetchComplete(new TrackerEventArgs(steps, TrackingType));
	}

	/// <summary>
	/// Each day's details.hourly_totals maps "yyyyMMddHH" to { "steps" }; each hour becomes a
	/// { "dateTime", "value" } record like the other trackers'.
	/// </summary>
	void OnHistoricalActivityCallback(List<object> items)
	{
		List<object> records = new List<object>();
		foreach (Dictionary<string, object> item in items)
		{
			Dictionary<string, object> hourly = (item["details"] as Dictionary<string, object>)["hourly_totals"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> hour in hourly)
			{
				// Each hour key is parsed with the invariant culture and rewritten with zero
				// minutes and seconds, for example hour 14 becomes "... 14:00:00".
				DateTime time = DateTime.ParseExact(hour.Key, "yyyyMMddHH", CultureInfo.InvariantCulture);
				records.Add(new Dictionary<string, object> {
					{ "dateTime", time.ToString("yyyy-MM-dd HH:mm:ss") },
					{ "value", Convert.ToInt32((hour.Value as Dictionary<string, object>)["steps"]) }
				});
			}
		}
		// The records are always tagged as steps, whatever type was requested.
		OnHistoryDataFetchComplete(new TrackerHistoryEventArgs(records, TrackingTypeEnum.step));
	}

	IEnumerator PollForActivityData(int pollingTime = 5)
	{
		while (KeepPolling)
		{
			IsPolling = true;
			// Types other than step keep the loop running without fetching anything.
			if (TrackingType == TrackingTypeEnum.step)
			{
				RequestActivityDataForToday();
			}
			yield return new WaitForSeconds(pollingTime);
			// IsPolling is false only for the instant between one wait ending and the next
			// iteration setting it again.
			IsPolling = false;
		}
	}
	#endregion
}
