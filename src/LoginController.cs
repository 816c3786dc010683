/*
 * Drives start-up sign-in. Initialize starts Facebook SDK setup with a timeout watchdog, and
 * InitializeAppUser loads or creates the local UserModel. AnonymousParseLogin signs in to Parse
 * with locally held credentials and creates the account after the first failure. A successful
 * Parse login runs PostParseLogin, which raises OnParseLoginComplete, links Facebook when a
 * session exists and feeds the Facebook profile into Mixpanel. Progress is signalled through
 * static Action fields, and all state is static, so a call lock and a retry counter keep logins
 * from overlapping or repeating. The file also holds invite, share and query-string helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Linq;
using Facebook.Unity;

public static class LoginController {

	/// <summary>
	/// Starts as an empty lambda so it can be invoked without a null check; Initialize adds the
	/// handler that sets UserReady.
	/// </summary>
	public static Action OnUserReady = () => {};
	public static bool UserReady = false;
	public static Action OnMonsterReady = () => {};
	public static Action OnAppInitialized = () => {};
	public static Action OnParseLoginComplete = () => {};
	public static Action OnFacebookLoginComplete = () => {};
	/// <summary>
	/// Set only in PostParseLogin; once true, AnonymousParseLogin refuses to run again, and
	/// ImportUserDataFromParse asserts it.
	/// </summary>
	public static bool LoggedInToParse{get; private set;}

	/// <summary>
	/// Seconds CheckFacebookTimeout waits before treating FB.Init as failed.
	/// </summary>
	private const int FacebookInitTimeout = 3;
	/// <summary>
	/// True while a Parse login request is in flight, so repeated AnonymousParseLogin calls return
	/// at once; the early returns and the async continuations reset it.
	/// </summary>
	private static bool loginCallLock;
	/// <summary>
	/// A failed login only tries to create an account while this is zero, so at most one automatic
	/// sign-up happens per run.
	/// </summary>
	private static int numAccountCreationTries;
	/// <summary>
	/// Set by OnInitComplete and read by CheckFacebookTimeout when the timeout expires.
	/// </summary>
	private static bool facebookInitCompleted;

	public static void Initialize()
	{
		// Added rather than assigned, so handlers attached elsewhere are kept.
		OnUserReady += () => {
			UserReady = true;
			Debug.Log("User ready!");
		};
		LoginController.InitializeFacebook();
	}

	/// <summary>
	/// Makes the saved UserModel, or a fresh one, current; it raises OnUserReady and then turns on
	/// saving to disk and to Parse. A fresh user also gets ImportUserDataFromParse attached to
	/// OnParseLoginComplete, so the server copy of the account fills the empty local model once
	/// Parse login finishes.
	/// </summary>
	public static void InitializeAppUser()
	{
		UserModel user = LoginController.LoadUserFromDisk();
		if (user == null)
		{
			Debug.Log("No user found on disk; creating new user.");			
			user = new UserModel();
			LoginController.OnParseLoginComplete += LoginController.ImportUserDataFromParse;
		}
		user.SetAsCurrentUser();
		OnUserReady();
		user.SetupAutoSaving();
		user.SetupAutoSavingToParse();
	}

	/// <summary>
	/// Returns what ObjectSerializer.Load gives for the default file; InitializeAppUser treats null
	/// as no saved user.
	/// </summary>
	public static UserModel LoadUserFromDisk()
	{
		UserModel userDesc = ObjectSerializer.Load<UserModel>(UserModel.DefaultSerializationFileName);			
		return userDesc;
	}

	#region Facebook
	private static void InitializeFacebook()
	{
		// FB.Init reports success through OnInitComplete. The watchdog coroutine runs on
		// GlobalDispatcher's shared MonoBehaviour because a static class cannot start coroutines.
		FB.Init(LoginController.OnInitComplete);
		GlobalDispatcher.SharedMonoBehavior.StartCoroutine(CheckFacebookTimeout());
	}

	/// <summary>
	/// Reports failure only if OnInitComplete has not set the flag within FacebookInitTimeout
	/// seconds; an init that finishes later still runs OnInitComplete.
	/// </summary>
	private static IEnumerator CheckFacebookTimeout()
	{
		yield return new WaitForSeconds(FacebookInitTimeout);
		if (!facebookInitCompleted)
		{
			OnFacebookInitFailed();
		}
	}

	private static void OnFacebookInitFailed()
	{
		Debug.LogWarning("Facebook initialization timed out.");
		HMMixpanel.SendError("Facebook initialization timed out", string.Empty);
		NetworkMonitor.SuggestNetworkIsOffline();
	}

	/// <summary>
	/// With a saved Facebook session this goes straight on to AfterFacebookLogin; otherwise nothing
	/// happens until LoginWithFacebook is called.
	/// </summary>
	private static void OnInitComplete()
	{
		facebookInitCompleted = true;
		if (FB.IsLoggedIn)
		{
			FB.ActivateApp();
			AfterFacebookLogin();
		}
	}

	/// <summary>
	/// Reuses an existing Facebook session; otherwise it asks for read permissions, and the result
	/// arrives in AuthCallback.
	/// </summary>
	public static void LoginWithFacebook()
	{
		// Send mixpanel event that login was clicked
		Mixpanel.SendEvent("login_clicked", new Dictionary<string, object>(){{"type", "facebook"}});
		if (FB.IsLoggedIn)
		{
			AfterFacebookLogin();
		}
		else
		{
			// permissions: public_profile, email, user_friends
			var perms = new List<string>(){"public_profile", "email", "user_friends"};
			FB.LogInWithReadPermissions(perms, LoginController.AuthCallback);
		}
	}

	/// <summary>
	/// Three outcomes. A session now exists, so login continues. The SDK reported an error, so it
	/// is logged and reported and the Facebook button is shown again for a retry. Neither, which is
	/// treated as the user cancelling.
	/// </summary>
	private static void AuthCallback(ILoginResult result)
	{
		if (FB.IsLoggedIn) {
			AfterFacebookLogin();
		} else if (result.Error != null) {
			Debug.LogWarning("Error Response:\n" + result.Error);
			HMMixpanel.SendError("Facebook login error: " + result.Error, string.Empty);

			GlobalDispatcher.ui.intro.loadingScreen.showFacebookButton();
		} else {
			Debug.Log ("User cancelled login");
		}
	}

	/// <summary>
	/// Tags analytics with the Facebook user ID, then links that account to the current Parse user
	/// if one exists and is not yet linked. OnFacebookLoginComplete is raised at once, without
	/// waiting for the link request, and even when no Parse user is signed in.
	/// </summary>
	private static void AfterFacebookLogin()
	{
		// Set up Mixpanel and better analytics
		var info = AccessToken.CurrentAccessToken;
		string fbID = info.UserId;
		Debug.Log("Logged in to Facebook with ID: " + fbID);
		Mixpanel.setDistinctID(fbID);
		Mixpanel.SendEvent("post_fb_login");

		// User may already have a Parse account, so need to link it to Facebook account.
		ParseUser user = ParseUser.CurrentUser;
		if (user == null)
		{
			Debug.LogWarning("Attempting to link FB account with Parse, but Parse user is not logged in!");
		}
		else
		if (!ParseFacebookUtils.IsLinked(user))
		{
			// The link result is only logged; a failure does not stop the login flow.
			ParseFacebookUtils.LinkAsync(ParseUser.CurrentUser, fbID, info.TokenString, info.ExpirationTime)
			.ContinueWith(t => {
				if (t.IsFaulted || t.IsCanceled)
				{
					Debug.LogWarning("Failed to link user with fb: " + t.Exception);
				}
				else
				{
					Debug.Log(string.Format("Successfully linked: {0} with fb id: {1}", ParseUser.CurrentUser.ObjectId, fbID));
				}
			});
		}
		OnFacebookLoginComplete();
	}

	/// <summary>
	/// Handles the /me graph response requested in PostParseLogin. An email, if present, is copied
	/// onto the Parse user object and saved. Each known profile field becomes a Mixpanel super
	/// property and is collected in loginData, which is sent as a $set profile update; the
	/// $-prefixed keys are Mixpanel's reserved profile property names.
	/// </summary>
	private static void OnFacebookUserDataFetch(IGraphResult result)
	{
		IDictionary<string, object> dict = result.ResultDictionary;

		ParseUserObject parseMe = ParseUserObject.GetMyUser();
		if (dict.ContainsKey("email"))
		{
			string email = dict["email"] as string;
			if (parseMe != null)
			{
				parseMe["email"] = email;
				parseMe.SaveAsync();
			}
		}

		Dictionary<string, object> loginData = new Dictionary<string, object>();
		loginData.Add("distinct_id", PlayerPrefs.GetString("mixpanel_distinct_id"));
		if (dict.ContainsKey("name"))
		{
			Mixpanel.SuperProperties["name"] = dict["name"] as string;
			loginData.Add("name", dict["name"]);
		}
		if (dict.ContainsKey("gender"))
		{
			Mixpanel.SuperProperties["gender"] = dict["gender"] as string;
			loginData.Add("gender", dict["gender"] as string);
		}
		if (dict.ContainsKey("email"))
		{
			Mixpanel.SuperProperties["email"] = dict["email"] as string;
			loginData.Add("$email", dict["email"]);
		}
		if (dict.ContainsKey("locale"))
		{
			Mixpanel.SuperProperties["locale"] = dict["locale"] as string;
			loginData.Add("locale", dict["locale"]);
		}
		if (dict.ContainsKey("location"))
		{
			Mixpanel.SuperProperties["location"] = dict["location"] as string;
			loginData.Add("location", dict["location"]);
		}
		if(dict.ContainsKey("birthday"))
		{
			// Whole years by truncating days/365, e.g. 3660 days gives 10; DateTime.Parse throws
			// on a birthday string it cannot read.
			int age = (int)((DateTime.UtcNow.Subtract(DateTime.Parse(dict["birthday"] as string))).TotalDays / 365);
			Mixpanel.SuperProperties["birthday"] = dict["birthday"] as string;
			Mixpanel.SuperProperties["age"] = age;
			loginData.Add("birthday", dict["birthday"]);
			loginData.Add("age", age);
		}
		if (dict.ContainsKey("first_name"))
		{
			loginData.Add("$first_name", dict["first_name"]);
		}
		if (dict.ContainsKey("last_name"))
		{
			loginData.Add("$last_name", dict["last_name"]);
		}

		// The anonymous login path sets a missing loginCount to 0 and then increments it, so a
		// count of 1 is treated here as the account's first sign-in.
		if (parseMe != null &&
		    parseMe.LoginCount == 1)
		{
			Mixpanel.SendEvent("user_created", loginData);
		}

		Mixpanel.SendProfile("$set", loginData);
	}
	#endregion

	/// <summary>
	/// Signs in to Parse with the username and password from LocalData. It returns at once if a
	/// request is running or login already succeeded, and when offline it waits for the network. On
	/// failure it queues CreateParseUser, but only the first time; on success it bumps loginCount
	/// and queues PostParseLogin on the main thread.
	/// </summary>
	public static void AnonymousParseLogin()
	{
		if (loginCallLock)
		{
			return;
		}
		loginCallLock = true;

		if (LoggedInToParse)
		{
			loginCallLock = false;
			Debug.LogWarning("Not logging in for the 2nd time.");
			return;
		}

		// Check if network is available
		if (!NetworkMonitor.ConnectionAvailable)
		{
			loginCallLock = false;
			Debug.LogWarning("Network not available, retrying anonymous login when network re-established.");
			// Removing before adding keeps a single subscription however often this offline path
			// runs.
			NetworkMonitor.OnConnectionEstablished -=  AnonymousParseLogin;
			NetworkMonitor.OnConnectionEstablished +=  AnonymousParseLogin;
			return;
		}

		// Send mixpanel event that login was clicked
		Mixpanel.SendEvent("login_clicked", new Dictionary<string, object>(){{"type", "anonymous"}});
				
		ParseUser user = null;	
		string username = LocalData.Username;
		string password = LocalData.Password;
		// The sign-up email is built from the username, so each generated account gets its own
		// address.
		string email = string.Format("blackhole+{0}@fitpet.example", username);

		ParseUser.LogInAsync(username, password).ContinueWith(t => {
			// Released before branching, so the queued CreateParseUser and any later call are not
			// blocked.
			loginCallLock = false;
			if (t.IsFaulted || t.IsCanceled)
			{
				Debug.LogWarning(string.Format("login failed: {0}", t.Exception));
				if (numAccountCreationTries == 0)
				{
					// Only after the first failure; if the new account's login also fails, nothing
					// else is tried.
					ParseProcessQueue.QueueOnMainThread(() => CreateParseUser(username, password, email));
				}
			}
			else
			{
				user = t.Result;
				// user is presumed to be connected by now.
				if (!user.ContainsKey("loginCount")) user["loginCount"] = 0;
				user.Increment("loginCount");
				// The save is not awaited; PostParseLogin is queued whatever its result.
				user.SaveAsync();

				ParseProcessQueue.QueueOnMainThread(() => PostParseLogin(/*needsToFetchEmail:*/true));
			}
		});
	}

	/// <summary>
	/// Signs up a Parse user with the given credentials. On success it sets
	/// ParseUserObject.IsNewUser and, on the main thread, stores the username and password in
	/// PlayerPrefs and calls AnonymousParseLogin again. That call sees numAccountCreationTries at
	/// 1, so if it fails no second account is created.
	/// </summary>
	private static void CreateParseUser(string username, string password, string email)
	{
		numAccountCreationTries++;

		var user = ParseObject.Create<ParseUser>();
		user["username"] = username;
		user["password"] = password;
		user["email"] = email;

		user.SignUpAsync().ContinueWith(t => {
			loginCallLock = false;
			if (t.IsFaulted || t.IsCanceled)
			{
				Debug.LogWarning("user create failed: " + t.Exception);
			}
			else
			{
				ParseUserObject.IsNewUser = true;
				// Handle success
				ParseProcessQueue.QueueOnMainThread(() => {
					PlayerPrefs.SetString("username", username);
					PlayerPrefs.SetString("password", password);
					LoginController.AnonymousParseLogin();
				});
			}
		});
	}

	/// <summary>
	/// Finishes a successful Parse login on the main thread. LoggedInToParse is set before
	/// OnParseLoginComplete is raised, which the assert in ImportUserDataFromParse relies on. With
	/// a live Facebook session it links the accounts if needed and requests /me for
	/// OnFacebookUserDataFetch. It then refreshes the user object, registers for push when
	/// notifications are on, and processes any crash report.
	/// </summary>
	private static void PostParseLogin(bool needsToFetchEmail)
	{
		Debug.Log("Post parse login: " + ParseUser.CurrentUser.ObjectId);
		LoggedInToParse = true;

		// Record the last login time in UTC
		LocalData.UTCLastLogin = DateTime.UtcNow;

		OnParseLoginComplete();

		Mixpanel.SendEvent("post_parse_login");

		// If we don't have the email address, try to fetch it from Facebook
		if (needsToFetchEmail && FB.IsLoggedIn)
		{
			if (!ParseFacebookUtils.IsLinked(ParseUser.CurrentUser))
			{
				var info = AccessToken.CurrentAccessToken;
				string fbID = info.UserId;
				ParseFacebookUtils.LinkAsync(ParseUser.CurrentUser, fbID, info.TokenString, info.ExpirationTime)
				.ContinueWith(t => {
					if (t.IsFaulted || t.IsCanceled)
					{
						Debug.LogWarning("Failed to link user with fb: " + t.Exception);
					}
				});
			}
			FB.ActivateApp();
			FB.API("/me", Facebook.Unity.HttpMethod.GET, OnFacebookUserDataFetch);
		}

		ParseUserObject.OnUserFetch();		
		if (UserModel.CurrentUser.NotificationsEnabled)
		{
			ParseProcessQueue.QueueOnMainThread(() => {
				SA_Singleton<ParsePushController>.instance.RegisterForPush();
			});
		}

		ParseCrashReporter.ProcessCrashReport();
	}

	/// <summary>
	/// Runs only once, because it detaches itself from OnParseLoginComplete. It then overwrites the
	/// local UserModel with the Parse user's data and saves it to disk.
	/// </summary>
	private static void ImportUserDataFromParse()
	{
		new Assert(LoggedInToParse).IsTrue();
		new Assert(ParseUserObject.GetMyUser()).IsNotNull();
		LoginController.OnParseLoginComplete -= LoginController.ImportUserDataFromParse;
		Debug.Log("Importing data from Parse user: " + ParseUserObject.GetMyUser().Email);
		UserModel.CurrentUser.CopyFromParseObject(ParseUserObject.GetMyUser());
		UserModel.CurrentUser.Save();
	}

	#region social sharing

	/// <summary>
	/// Builds a Branch deep-link payload with the referrer's public ID, the current pod ID and the
	/// monster name. It tags the payload with the bundle version and opens Branch's share flow with
	/// the given text; the assert requires a current pod that has an ID.
	/// </summary>
	public static void SendBranchInvite(string text)
	{
		new Assert(GamePodController.CurrentGamePod != null ? GamePodController.CurrentGamePod.ParseObjectId : null).IsNotNull();
		Debug.Log("Creating invite: " + string.Format("user: {0}, pod:{1}",
		                                              UserModel.CurrentUser.PublicModel.ParseObjectId,
		                                              GamePodController.CurrentGamePod != null ?  GamePodController.CurrentGamePod.ParseObjectId : string.Empty));
		
		var buo = new Dictionary<string, object> (); 
		buo.Add ("referral", UserModel.CurrentUser.PublicModel.ParseObjectId);
		buo.Add ("pod", GamePodController.CurrentGamePod != null ?  GamePodController.CurrentGamePod.ParseObjectId : string.Empty);
		buo.Add ("name", UserModel.CurrentUser.Monster.Name);
		buo.Add ("$og_title", "VallaRel Invite");
		buo.Add ("$og_image_url", "http://fitpet.example/img/logo_512.jpg");		
		buo.Add ("$always_deeplink", "true");
		buo.Add ("$ios_url", "vallarel://invite");
		buo.Add ("$android_url", "vallarel://invite");
		buo.Add ("$ios_redirect_timeout", "2000");

		var tags = new List<string> ();
		tags.Add (CurrentBundleVersion.version);

		Branch.shareLink (buo, tags, text, "invite", null, null, (url, error) => {
			if (error != null) {
				Debug.LogError("Branch.shareLink failed: " + error);
			}
			else {
				Debug.Log("Branch.shareLink shared params: " + url);
			}
		});
	}

	private static void SendFacebookInvites()
	{
		// Facebook login is asynchronous, and the invite below is sent without waiting for it.
		LoginWithFacebook();

		// The query gets a referral parameter and, when a current pod exists, a pod parameter, the
		// same two values the Branch invite carries.
		string fbAppLinkUrl = "https://fb.me/APP_LINK_ID"; 
		
		// append referral id
		fbAppLinkUrl += "?referral=" + UserModel.CurrentUser.PublicModel.ParseObjectId;

		// append the pod
		fbAppLinkUrl += GamePodController.CurrentGamePod != null ? "&pod=" + GamePodController.CurrentGamePod.ParseObjectId : null;
		
		Uri fbAppUri = new Uri (fbAppLinkUrl);
		Uri previewUri = new Uri ("http://fitpet.example/img/logo_512.jpg");
		FB.Mobile.AppInvite (fbAppUri, previewUri, SendInviteCallback);
	}

	private static void SendInviteCallback(IAppInviteResult result)
	{
		Debug.Log (result.ToString());
	}

	/// <summary>
	/// Shares through Facebook a link to the App Store page on iPhone, the Play Store page on
	/// Android, or the website elsewhere, with the logo as preview.
	/// </summary>
	public static void ShareMessage(string shareText)
	{
		string url = "http://fitpet.example";
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			url = "https://itunes.apple.com/us/app/vallarel/id000000000";
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			url = "https://play.google.com/store/apps/details?id=com.example.fitpet";
		}

		Uri contentUrl = new Uri(url);
		Uri previewURI = new Uri("http://fitpet.example/img/logo_512.jpg");
		FB.ShareLink(contentUrl, "VallaRel", shareText, previewURI, ShareMessageCallback);
	}

	private static void ShareMessageCallback(IShareResult response)
	{

	}

	#endregion

	#region parsing util

	/// <summary>
	/// Takes the part after the first '?', or the whole string if there is none, splits it on
	/// '&amp;', then splits each piece on '='. A piece with exactly one '=' gives a key and a
	/// value; any other piece keeps only its first part, with an empty value. For example,
	/// "x?ref=ab&amp;pod" gives ref=ab and pod="", and "a=b=c" gives a="". Values are not
	/// URL-decoded, and an empty input yields one empty key.
	/// </summary>
	public static NameValueCollection ParseQueryString(string url)
	{
		NameValueCollection nvc = new NameValueCollection();
		
		// remove anything other than query string from url
		if (url.Contains("?"))
		{
			url = url.Substring(url.IndexOf('?') + 1);
		}

		foreach (string vp in Regex.Split(url, "&"))
		{
			string[] singlePair = Regex.Split(vp, "=");
			if (singlePair.Length == 2)
			{
				nvc.Add(singlePair[0], singlePair[1]);
			} else {
				// only one key with no value specified in query string
				nvc.Add(singlePair[0], string.Empty);
			}
		}
		
		return nvc;
	}
	#endregion
}
