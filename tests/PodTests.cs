using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J16, J3: the team (game pod) made at sign-in, invites through Branch links, joining, the owner's
/// writes, and the Facebook sign-in.
/// </summary>
public class PodTests
{
	static T Find<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	static string[] Slots(Component view)
	{
		return view.GetComponentsInChildren<GamePodMateView>().Select(m => m.GetComponent<Text>().text).ToArray();
	}

	/// <summary>
	/// Taps the map button and the pod summary on the map, which opens the team screen, and waits
	/// for the screen to list the slots.
	/// </summary>
	static void OpenTeam(params string[] slots)
	{
		Game.Tap("MainMapButton");
		Game.Tap(Find<PodSummaryView>().GetComponent<Button>());
		PodDetailView team = Find<PodDetailView>();
		Assert.True(Game.RunUntil(() => Slots(team).SequenceEqual(slots)));
	}

	/// <summary>
	/// Taps the team screen's rename button and submits the name in the dialog it opens.
	/// </summary>
	static void Rename(string name)
	{
		Game.Tap("EditPodNameButton");
		GenericExpandingInputDialog dialog = Find<GenericExpandingInputDialog>();
		dialog.TextInput.text = name;
		Game.Tap("GenericInputPrefab(Clone)/OkButton");
		Assert.True(Game.RunUntil(() => dialog == null));
	}

	static IDictionary<string, object> PodRow(string id)
	{
		return ParseServer.Rows("GamePod").Single(r => Equals(r["objectId"], id));
	}

	static bool PodSaved()
	{
		return GamePodController.CurrentGamePod != null && GamePodController.CurrentGamePod.ParseObjectId != null;
	}

	/// <summary>
	/// After a restart: the saved team has been read again from Parse.
	/// </summary>
	static bool Imported()
	{
		Engine.Frame();
		bool imported = false;
		GamePodController.CurrentGamePod.PropertyChanged += (sender, e) => imported |= e.PropertyName == "Owner";
		return Game.RunUntil(() => imported);
	}

	[Fact]
	public void FirstSignInFoundsATeamKeptOverARestart()
	{
		Game.Fresh();
		Game.Start();
		int ready = 0;
		GamePodController.GamePodReady += () => ready++;
		Assert.True(Game.RunUntil(PodSaved));
		GamePodModel pod = GamePodController.CurrentGamePod;
		Assert.True(pod.AmITheOwner());
		Assert.Equal(1, ready);
		IDictionary<string, object> row = PodRow(pod.ParseObjectId);
		Assert.Equal("Team Monster", row["podName"]);
		Assert.Equal(UserModel.CurrentUser.PublicModel.ParseObjectId, ((IDictionary<string, object>)Assert.Single((IList<object>)row["players"]))["objectId"]);
		Assert.True(File.Exists(Path.Combine(Game.DataPath, "hm-save-file.game-pod")));
		PodSummaryView summary = Find<PodSummaryView>();
		Assert.True(Game.RunUntil(() => Slots(summary).SequenceEqual(new[] { "Alf", "Invite", "Invite", "Invite" })));
		Assert.Equal("Team Monster", summary.TeamNameTextField.text);

		// The next start takes the saved team and finds it again on Parse.
		UserModel.CurrentUser.TutorialCheckpoint = 4;
		Game.Restart();
		Assert.True(Imported());
		Assert.Equal(pod.ParseObjectId, GamePodController.CurrentGamePod.ParseObjectId);
		Assert.Single(ParseServer.Rows("GamePod"));
	}

	[Fact]
	public void AnInvitedPlayerJoinsTheTeamAndOnlyTheOwnerWritesIt()
	{
		// The owner is past the tutorial, so the map button shows.
		Game.ReturningPlayer();
		Assert.True(Game.RunUntil(PodSaved));
		string podId = GamePodController.CurrentGamePod.ParseObjectId, ownerId = UserModel.CurrentUser.PublicModel.ParseObjectId;
		// The team screen's invite panel sends the invite as a link.
		OpenTeam("Alf", "Invite", "Invite", "Invite");
		Game.Tap("InviteButton");
		GenericExpandingEditorDialog invite = Find<GenericExpandingEditorDialog>();
		invite.TextInput.text = "Join my team!";
		Game.Tap("GenericEditorPrefab(Clone)/OkButton");
		string link = Game.Logs.Last(l => l.StartsWith("Branch.shareLink shared params: ")).Substring(32);
		NameValueCollection query = LoginController.ParseQueryString(link);
		Assert.Equal(ownerId, query["referral"]);
		Assert.Equal(podId, query["pod"]);

		// A second player on a new device opens the link.
		Game.SwitchDevice("A", "B");
		Engine.Frame();
		Branch.SimulateOpenedLink(query.AllKeys.ToDictionary(k => k, k => (object)Uri.UnescapeDataString(query[k])));
		Engine.SetFocus(true);
		// The player, who has named the monster, answers as soon as they are asked.
		UserModel.CurrentUser.Monster.Name = "Bo";
		UserModel.CurrentUser.TutorialCheckpoint = 4;
		Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectOfType<GenericExpandingYesNoModal>() != null));
		GenericExpandingYesNoModal ask = UnityEngine.Object.FindObjectOfType<GenericExpandingYesNoModal>();
		Assert.Equal("Alf invited you to their team. Join?", ask.DisplayText.text);
		// The team has walked 25 floobits so far.
		ParseServer.PutRow("GamePod", new Dictionary<string, object> { { "objectId", podId }, { "podTotalFloobits", 25 } });
		Game.Tap("GenericYesNoPrefab(Clone)/YesButton");
		Assert.True(Game.RunUntil(() => PodSaved() && GamePodController.CurrentGamePod.ParseObjectId == podId));
		Assert.Equal(2, GamePodController.CurrentGamePod.Players.Count);
		Assert.Equal(25, GamePodController.CurrentGamePod.PodTotalFloobits);
		Assert.False(GamePodController.CurrentGamePod.AmITheOwner());
		// The player's own one-person team is closed: the one team row they own is no longer active.
		string bo = UserModel.CurrentUser.PublicModel.ParseObjectId;
		Func<IDictionary<string, object>, bool> boOwns = r => Equals(((IDictionary<string, object>)r["owner"])["objectId"], bo);
		Assert.True(Game.RunUntil(() => ParseServer.Rows("GamePod").Where(boOwns).All(r => false.Equals(r["active"]))));
		Assert.Single(ParseServer.Rows("GamePod"), r => boOwns(r));
		// Past the tutorial on the next start, the player opens the team from the map.
		Game.Restart();
		Assert.True(Imported());
		OpenTeam("Bo", "Alf", "Invite", "Invite");
		Assert.Null(GameObject.Find("EditPodNameButton"));
		GamePodController.RenameGamePod(GamePodController.CurrentGamePod, "Bo's team");
		Game.RunUntil(() => false, 15);
		Assert.Equal("Team Monster", PodRow(podId)["podName"]);

		// The owner sees the new player after the next import, and renames the team from the team
		// screen; an empty name is refused.
		Game.SwitchDevice("B", "A");
		PodSummaryView summary = Find<PodSummaryView>();
		Assert.True(Game.RunUntil(() => Slots(summary)[1] == "Bo"));
		Assert.Equal(new[] { "Alf", "Bo", "Invite", "Invite" }, Slots(summary));
		OpenTeam("Alf", "Bo", "Invite", "Invite");
		Rename("");
		GenericExpandingDialogScript error = Find<GenericExpandingDialogScript>();
		Assert.Equal("Pod name cannot be empty.", error.DisplayText.text);
		// It stays until its button is tapped, after its first second.
		Game.RunUntil(() => false, 1.5f);
		Game.Tap("ModalPrefab(Clone)/OkButton");
		Assert.True(Game.RunUntil(() => error == null, 1));
		Assert.Equal("Team Monster", PodRow(podId)["podName"]);
		Rename("Alf's team");
		Assert.True(Game.RunUntil(() => "Alf's team".Equals(PodRow(podId)["podName"]) && summary.TeamNameTextField.text == "Alf's team"));
	}

	[Fact]
	public void TheOwnersFloobitChangeGoesToParseAsAnIncrement()
	{
		Game.Fresh();
		Game.Start();
		Tracker.Connect();
		Tracker.History();
		Assert.True(Game.RunUntil(() => PodSaved() && PodRow(GamePodController.CurrentGamePod.ParseObjectId).ContainsKey("podTotalFloobits")));
		string podId = GamePodController.CurrentGamePod.ParseObjectId;

		// Another change reaches the server before the owner's walk is sent.
		ParseServer.PutRow("GamePod", new Dictionary<string, object> { { "objectId", podId }, { "podTotalFloobits", 25 } });
		Tracker.Walk(3 * Tracker.Floobit);
		Assert.True(Game.RunUntil(() => PodRow(podId)["podTotalFloobits"] is double total && Math.Abs(total - 28) < 1e-3));
	}

	[Theory]
	[InlineData("https://app.link.local/?referral=u1&pod=p1", "referral=u1;pod=p1")]
	[InlineData("referral=u1&pod", "referral=u1;pod=")]
	[InlineData("vallarel://invite?a=1=2&b=", "a=;b=")]
	[InlineData("", "=")]
	public void ParseQueryStringSplitsTheQuery(string url, string pairs)
	{
		NameValueCollection query = LoginController.ParseQueryString(url);
		Assert.Equal(pairs, string.Join(";", query.AllKeys.Select(k => k + "=" + query[k])));
	}

	[Theory]
	[InlineData(RuntimePlatform.Android, "https://play.google.com/store/apps/details?id=com.example.fitpet")]
	[InlineData(RuntimePlatform.LinuxPlayer, "http://fitpet.example/")]
	public void TheFacebookShareSendsThePlatformsLink(RuntimePlatform platform, string link)
	{
		Game.Fresh();
		Application.platform = platform;
		LoginController.ShareMessage("Alf walked 10,000 steps!");
		Assert.True(Game.Logged("FB.ShareLink shared " + link + " "));
		Assert.True(Game.Logged("\": Alf walked 10,000 steps! (image http://fitpet.example/img/logo_512.jpg)"));
	}

	[Fact]
	public void FacebookSignInLinksTheUserAndSendsTheProfile()
	{
		Game.Fresh();
		// The server refuses the first logins, so the login screen stays up with its buttons.
		ParseServer.FailNextLogins = 2;
		Game.Start();
		Assert.False(Game.RunUntil(() => LoginController.LoggedInToParse, 10));
		UserModel.CurrentUser.TutorialCheckpoint = 4;
		string birthday = DateTime.UtcNow.AddDays(-(365 * 30 + 100)).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
		Dictionary<string, object> me = new Dictionary<string, object> {
			{ "email", "bo@example.com" }, { "name", "Bo Test" }, { "first_name", "Bo" }, { "birthday", birthday } };
		// The login screen's button opens Facebook's dialog, where the player signs in.
		Game.Tap("FacebookButton");
		FB.SetTestUser("fb-1", me);
		Assert.True(Game.RunUntil(() => ParseServer.Rows("_User")[0].ContainsKey("authData")));
		Assert.False(Game.Logged("Error Response"));
		Assert.Equal("fb-1", ((IDictionary<string, object>)((IDictionary<string, object>)ParseServer.Rows("_User")[0]["authData"])["facebook"])["id"]);

		// The next start fetches "/me" while signing in, as the Facebook session is still there.
		Game.Restart();
		FB.SetTestUser("fb-1", me);
		Assert.True(Game.RunUntil(() => "bo@example.com".Equals(ParseServer.Rows("_User")[0]["email"])));
		IDictionary<string, object> profile = Mixpanel.SentProfiles.Single(p => p.Key == "$set" && p.Value.ContainsKey("age")).Value;
		Assert.Equal(30, profile["age"]);
		Assert.Equal("bo@example.com", profile["$email"]);
		Assert.Equal("Bo", profile["$first_name"]);
	}
}
