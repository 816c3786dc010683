using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J1, J2, J26: the start, the anonymous sign-in and what it reports.
/// </summary>
public class StartTests
{
	static bool LoggedIn()
	{
		return Game.Logged("Logged in.");
	}

	static string[] Events()
	{
		lock (Mixpanel.SentEvents) return Mixpanel.SentEvents.Select(e => e.Key).ToArray();
	}

	[Fact]
	public void FirstStartMakesAnAccountAndSecondStartLogsItInAgain()
	{
		Game.Fresh();
		CrashReport.SetLastReport("crashed", DateTime.UtcNow);
		Game.Start();
		Assert.True(Game.RunUntil(LoggedIn));
		Assert.True(Game.Logged("No user found on disk; creating new user."));
		Assert.True(Game.Logged("Network connection online."));
		IDictionary<string, object> user = Assert.Single(ParseServer.Rows("_User"));
		Assert.True(Game.Logged("Post parse login: " + user["objectId"]));
		Assert.Equal(1L, user["loginCount"]);
		Assert.Equal(new[] { "app_install", "app_open" }, Events().Take(2));
		Assert.Contains("ftue_start", Events());
		Assert.Equal(0, UserModel.CurrentUser.TutorialCheckpoint);
		Assert.True(Game.RunUntil(() => !GameObject.Find("LoginScreen").GetComponent<LoginScreenVisibility>().IsVisible(), 1));
		// The crash report went to Parse once and was removed once saved.
		Assert.Equal("crashed", Assert.Single(ParseServer.Rows("CrashReports"))["text"]);
		Assert.True(Game.RunUntil(() => CrashReport.lastReport == null, 1));

		// The tutorial's end sets checkpoint 4 (TutorialMap:247); an unfinished tutorial starts over
		// with fresh sign-in data (IntroController wipes LocalData at checkpoint 0).
		UserModel.CurrentUser.TutorialCheckpoint = 4;
		Game.Restart();
		// The returning player's loading screen is hidden, not shown after that.
		bool loading = false;
		GlobalDispatcher.ui.intro.loadingScreen.show += () => loading = true;
		GlobalDispatcher.ui.intro.loadingScreen.hide += () => loading = false;
		Assert.True(Game.RunUntil(LoggedIn));
		Assert.False(loading);
		Assert.False(Game.Logged("No user found on disk"));
		Assert.Equal(4, UserModel.CurrentUser.TutorialCheckpoint);
		user = Assert.Single(ParseServer.Rows("_User"));
		Assert.True(Game.Logged("Post parse login: " + user["objectId"]));
		Assert.Equal(2L, user["loginCount"]);
		Assert.Equal("app_open", Events()[0]);
		Assert.DoesNotContain("ftue_start", Events());
		Assert.Single(ParseServer.Rows("CrashReports"));
	}

	[Fact]
	public void SignInWaitsForTheNetworkProbe()
	{
		Game.Fresh();
		Game.StatusOnline(false);
		Game.Start();
		Assert.False(Game.RunUntil(LoggedIn, 10));
		Assert.True(Game.Logged("Network not available, retrying anonymous login when network re-established."));
		Assert.Empty(ParseServer.Rows("_User"));

		Game.StatusOnline(true);
		Assert.True(Game.RunUntil(LoggedIn));
		Assert.True(Game.Logged("Network connection online."));
		Assert.Equal(1L, Assert.Single(ParseServer.Rows("_User"))["loginCount"]);
	}

	[Fact]
	public void FailedLoginsMakeTheAccountOnceAndTheLoginScreenTriesAgain()
	{
		Game.Fresh();
		// The login before the account and the one after it both fail.
		ParseServer.FailNextLogins = 2;
		Game.Start();
		Assert.True(Game.RunUntil(() => { lock (Game.Logs) return Game.Logs.Count(l => l.StartsWith("login failed")) == 2; }));
		Assert.False(Game.RunUntil(LoggedIn, 10));
		Assert.Single(ParseServer.Rows("_User"));
		Assert.Equal(2, Events().Count(e => e == "login_clicked"));
		Assert.False(LoginController.LoggedInToParse);

		// The login screen's button tries again.
		Game.Tap("AnonymousLoginButton");
		Assert.True(Game.RunUntil(LoggedIn));
		Assert.Single(ParseServer.Rows("_User"));
	}
}
