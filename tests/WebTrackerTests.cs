/*
 * Runs the web step trackers' sign-in, token refresh and failure handling against the local
 * TrackerServer, whose hosts are mapped when the field is created and which is disposed after each
 * test. Start logs a player in and keeps the most recent OnTrackerLoginFailed args in failure.
 * Redirect hands a return URL to SharedMonoBehavior.OpenedURL, carrying a code from the server's
 * SignIn, and the app then exchanges that code. Arrived, which requires fetched history and an
 * exact step total for today, stands as the proof of a completed login.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J8-J10: the web trackers against the local stand-in of their APIs. (Google Fit, J11, is in TrackerTests.)
/// </summary>
public class WebTrackerTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new class instance for each test, so every test gets its own server and the
	/// steps it adds.
	/// </summary>
	readonly Stubs.TrackerServer server = new Stubs.TrackerServer().MapHosts();
	TrackerFailureArgs failure;

	public void Dispose() => server.Dispose();

	void Start(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
	{
		TrackerTests.StartLoggedIn(platform);
		TrackingServiceController.OnTrackerLoginFailed += args => failure = args;
	}

	/// <summary>The OS hands the app the browser's redirect.</summary>
	static void Redirect(string url) => Object.FindObjectOfType<SharedMonoBehavior>().OpenedURL(url);

	static bool Arrived(int todaysSteps) => TrackingServiceController.instance.HasFetchedHistory && UserModel.CurrentUser.TodaysStepTotal == todaysSteps;

	void SignInToFitbit()
	{
		// Two past entries, yesterday at 9:00 and ten days back, plus 120 and 80 today, whose sum
		// of 200 is what Arrived(200) waits for.
		server.AddSteps(DateTime.Today.AddDays(-1).AddHours(9), 300);
		server.AddSteps(DateTime.Today.AddDays(-10), 1000);
		server.AddSteps(DateTime.Today.AddMinutes(1), 120);
		server.AddSteps(DateTime.Today.AddMinutes(20), 80);
		Start();
		TrackerTests.Choose("Fitbit");
		Assert.StartsWith("https://www.fitbit.com/oauth2/authorize?", Application.OpenedURLs.Single());
		Redirect("hm://fitbit?code=" + server.SignIn());
		Assert.True(Game.RunUntil(() => Arrived(200)));
	}

	[Fact]
	public void FitbitSignsInInTheBrowserAndLaterStartsWithItsStoredTokenAndWhenRevokedTheMenuOpensOnOneTap()
	{
		SignInToFitbit();
		// The hour-9 average comes from yesterday's 300 alone; the historical average divides 300
		// + 1000 by the 1 + 14 days covered.
		Assert.Equal(300f, TrackingServiceController.instance.HourlyAverages[9]);
		// 15-minute data for the week, daily totals back to 20 days: day -1 and days -20 to -7.
		Assert.Equal(1300f / 15, UserModel.CurrentUser.HistoricalStepAverage, 2);

		// At checkpoint 4 the restart goes to the main scene and logs in with the stored token,
		// opening no URL. The 50 steps at 0:30 raise today's total to 250.
		UserModel.CurrentUser.TutorialCheckpoint = 4;
		Game.Restart();
		int logins = 0;
		TrackingServiceController.OnTrackerLoginSuccess += () => logins++;
		server.AddSteps(DateTime.Today.AddMinutes(30), 50);
		Assert.True(Game.RunUntil(() => Arrived(250)));
		Assert.Empty(Application.OpenedURLs);
		// The valid stored token logs in once, with no refresh besides.
		Assert.Equal(1, logins);

		// The tokens revoked, the tracker fails; one tap on the step meter opens the menu.
		TrackingServiceController.OnTrackerLoginFailed += args => failure = args;
		// With refresh: true the refresh is refused as well. In the next test the plain
		// ExpireTokens() is recovered from by refreshing, with no failure.
		server.ExpireTokens(refresh: true);
		Assert.True(Game.RunUntil(() => failure != null));
		Game.Tap("StepMeterButton");
		// Half a second lets the popup show before Showing is checked. If no popup exists, ?.
		// yields null and the assertion fails rather than throwing.
		Game.RunUntil(() => false, 0.5f);
		Assert.True(Object.FindObjectOfType<ServiceSelectorPopup>()?.GetComponent<WidgetVisibility>().Showing);
	}

	[Fact]
	public void FitbitRefreshesAnExpiredTokenAndFailsWhenTheRefreshIsRefused()
	{
		SignInToFitbit();
		server.ExpireTokens();
		server.AddSteps(DateTime.Today.AddMinutes(30), 50);
		Assert.True(Game.RunUntil(() => UserModel.CurrentUser.TodaysStepTotal == 250));
		Assert.Null(failure);

		server.ExpireTokens(refresh: true);
		Assert.True(Game.RunUntil(() => failure != null));
		Assert.False(TrackingServiceController.TrackingService.IsLoggedIn());
	}

	[Fact]
	public void FitbitFailsTheLoginWhenItsApiCannotBeReached()
	{
		Start();
		TrackerTests.Choose("Fitbit");
		// Pointing the API host at port 1 on loopback makes its connections fail, so the code
		// exchange cannot complete.
		Stubs.HostMap.Set("api.fitbit.com", "127.0.0.1:1");
		Redirect("hm://fitbit?code=" + server.SignIn());
		Assert.True(Game.RunUntil(() => failure != null, 5));

		// Reachable again, Connect signs in; then a poll that gets no answer fails the login too.
		server.MapHosts();
		failure = null;
		Game.Tap(Object.FindObjectOfType<LifeLogButtonScript>().ConnectButton);
		Redirect("hm://fitbit?code=" + server.SignIn());
		// No steps are added in this test, so a completed login shows up as a total of 0.
		Assert.True(Game.RunUntil(() => Arrived(0)));
		Stubs.HostMap.Set("api.fitbit.com", "127.0.0.1:1");
		Assert.True(Game.RunUntil(() => failure != null, 10));
	}

	[Fact]
	public void AFitbitSignInRefusedInTheBrowserAndTriedAgainExchangesItsCodeOnce()
	{
		Start();
		TrackerTests.Choose("Fitbit");
		Redirect("hm://fitbit?error=access_denied");
		Assert.True(Game.RunUntil(() => failure != null));
		failure = null;
		int logins = 0;
		TrackingServiceController.OnTrackerLoginSuccess += () => logins++;
		Game.Tap(Object.FindObjectOfType<LifeLogButtonScript>().ConnectButton);
		Redirect("hm://fitbit?code=" + server.SignIn());
		Assert.True(Game.RunUntil(() => Arrived(0)));
		Game.RunUntil(() => false, 1);
		// One login and no failure, even after an extra second, shows the code was exchanged once
		// and the earlier refusal left nothing behind to retry.
		Assert.Equal((1, null), (logins, failure));
	}

	[Theory]
	[InlineData("Fitbit", "hm://fitbit?code=")]
	[InlineData("Jawbone", "hm://jawbone?code=")]
	public void ABadCodeFailsTheLogin(string service, string redirect)
	{
		Start();
		TrackerTests.Choose(service);
		// "forged" was never issued by the server, so the exchange is refused for either service.
		Redirect(redirect + "forged");
		Assert.True(Game.RunUntil(() => failure != null));
		Assert.False(TrackingServiceController.TrackingService.IsLoggedIn());
	}

	[Fact]
	public void JawboneSignsInAndBringsTodaysStepsAndHistory()
	{
		server.AddSteps(DateTime.Today.AddDays(-1).AddHours(9), 300);
		// Both past entries fall in hour 9, 300 and 500, so they average 400 for that hour; the
		// historical average is also 400. Today's 70 is what Arrived waits for.
		server.AddSteps(DateTime.Today.AddDays(-2).AddHours(9).AddMinutes(30), 500);
		server.AddSteps(DateTime.Today.AddMinutes(1), 70);
		Start();
		TrackerTests.Choose("Jawbone");
		Assert.StartsWith("https://jawbone.com/auth/oauth2/auth?", Application.OpenedURLs.Single());
		Redirect("hm://jawbone?code=" + server.SignIn());
		Assert.True(Game.RunUntil(() => Arrived(70)));
		Assert.Equal(400f, TrackingServiceController.instance.HourlyAverages[9]);
		Assert.Equal(400f, UserModel.CurrentUser.HistoricalStepAverage);
		Assert.True(UserModel.CurrentUser.TotalSteps > 0);
	}

	[Fact]
	public void LifeLogSignsInInItsWebViewA401SignsOutAndConnectSignsInAgain()
	{
		server.AddSteps(DateTime.Today.AddDays(-1).AddHours(9), 300);
		server.AddSteps(DateTime.Now, 40);
		// On Android, LifeLog signs in inside an in-app UniWebView rather than through an opened
		// URL. The simulated navigation to the redirect with a code completes it.
		Start(RuntimePlatform.Android);
		LifeLogButtonScript button = Object.FindObjectOfType<LifeLogButtonScript>();
		TrackerTests.Choose("LifeLog");
		UniWebView page = Object.FindObjectOfType<UniWebView>();
		Assert.StartsWith("https://platform.lifelog.sonymobile.com/oauth/2/authorize?", page.url);
		page.SimulateNavigation("https://oauth-redirect.example/?state=hm&code=" + server.SignIn());
		Assert.True(Game.RunUntil(() => Arrived(40)));
		Assert.Equal(300f, TrackingServiceController.instance.HourlyAverages[9]);
		Assert.True(button.BadgeImage.enabled);
		Assert.False(button.ConnectButton.gameObject.activeSelf);

		// Once the refresh is refused, the button shows its border and the Connect button again in
		// place of the badge.
		server.ExpireTokens(refresh: true);
		Assert.True(Game.RunUntil(() => failure != null));
		Game.RunUntil(() => false, 1);
		Assert.True(button.BorderImage.enabled);
		Assert.True(button.ConnectButton.gameObject.activeSelf);

		// Connect tries the stored refresh token; it is revoked, so one sign-in page opens.
		int pages = Object.FindObjectsOfType<UniWebView>().Length;
		Game.Tap(button.ConnectButton);
		Game.RunUntil(() => false, 1);
		Assert.Equal(pages + 1, Object.FindObjectsOfType<UniWebView>().Length);
		// The newest web view is the sign-in page that Connect opened; completing it restores the
		// badge and hides Connect.
		Object.FindObjectsOfType<UniWebView>().Last().SimulateNavigation("https://oauth-redirect.example/?state=hm&code=" + server.SignIn());
		Assert.True(Game.RunUntil(() => button.BadgeImage.enabled && !button.ConnectButton.gameObject.activeSelf));
	}
}
