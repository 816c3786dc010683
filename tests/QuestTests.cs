/*
 * Drives the running game through key quests. A helper signs in, gets past the tutorial, joins
 * Bo's team by accepting an invite, and moves the walk to the IceWorld gate with a step update.
 * The tests then start a quest from the team screen, walk a quest to its goal, compute statuses
 * and countdowns, and follow the refresh of quests from Parse. Rows go straight into the test
 * Parse server, and the game picks them up within bounded waits. The fields are set by
 * TeamAtTheGate, so any test that reads them calls it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J15: key quests started by a team at a gate, their status, the key they earn, and their refresh
/// from Parse.
/// </summary>
public class QuestTests
{
	/// <summary>
	/// The main screen's quest button; its activeSelf shows whether the game offers a quest.
	/// </summary>
	GameObject mainButton;
	Button button;
	Text label;
	string bo, me;

	/// <summary>
	/// The running game with the main screen's and the team screen's quest buttons, the player in
	/// Bo's team (joined as an invite does) and its walk brought up to the IceWorld gate by a step
	/// update.
	/// </summary>
	void TeamAtTheGate()
	{
		// Past the tutorial, so the map button shows; the quest button is found before it hides.
		Game.Fresh();
		Game.Start();
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.")));
		UserModel.CurrentUser.TutorialCheckpoint = 4;
		Game.Restart();
		mainButton = GameObject.Find("MainScreenQuestButton");
		button = GameObject.Find("PodDetailView/QuestButton").GetComponent<Button>();
		label = button.GetComponent<Text>();
		// Waits until the player's own team has a Parse id, so the later switch to Bo's team shows
		// as a change of id.
		Assert.True(Game.RunUntil(() => GamePodController.CurrentGamePod?.ParseObjectId != null));

		// Bo's generated objectId serves as a pointer in rows and as the expected first quest
		// player.
		bo = ParseServer.PutRow("PublicUser", new Dictionary<string, object> { { "monsterName", "Bo" } });
		string pod = ParseServer.PutRow("GamePod", new Dictionary<string, object> {
			{ "podName", "Bo's team" }, { "active", true }, { "owner", Pointer(bo) }, { "players", new List<object> { Pointer(bo) } } });
		// The invite opens a yes/no prompt, and tapping Yes joins the pod, as a real invite would.
		GamePodController.AskToAddUserToPod("Bo", pod, bo);
		Game.Tap("GenericYesNoPrefab(Clone)/YesButton");
		Assert.True(Game.RunUntil(() => GamePodController.CurrentGamePod.ParseObjectId == pod));
		me = UserModel.CurrentUser.PublicModel.ParseObjectId;

		// Until the walk reaches the gate, the main quest button stays hidden.
		Assert.False(mainButton.activeSelf);
		// Setting these totals and running the calculation moves the walk; the next assertion
		// requires that it stops at the gate.
		UserModel.CurrentUser.HistoricalStepAverage = 5000;
		UserModel.CurrentUser.TotalSteps = 25000;
		SA_Singleton<StepCalculator>.instance.GetCalculatedStepPerformancePercentage();
		Assert.True(JourneyController.IsStoppedAtGate);
	}

	/// <summary>
	/// QuestButton redraws once a second of real time, which the fixed frames outrun.
	/// </summary>
	const float LabelWait = 600;

	/// <summary>
	/// Taps the map button and the pod summary on the map, which opens the team screen.
	/// </summary>
	static void OpenTeam()
	{
		Game.Tap("MainMapButton");
		Game.Tap(UnityEngine.Object.FindObjectOfType<PodSummaryView>().GetComponent<Button>());
	}

	/// <summary>
	/// An unfetched object holding only the id, stored in rows as a pointer.
	/// </summary>
	static ParsePublicUser Pointer(string id)
	{
		return ParseObject.CreateWithoutData<ParsePublicUser>(id);
	}

	/// <summary>
	/// True once the current journey lists the key among those used.
	/// </summary>
	static bool Key(QuestKey key)
	{
		return JourneyController.CurrentJourney.KeysUsed.Contains(key);
	}

	[Fact]
	public void TheTeamStartsTheQuestForTheGatesKey()
	{
		TeamAtTheGate();
		Assert.True(mainButton.activeSelf);
		OpenTeam();
		Assert.True(Game.RunUntil(() => label.text == "Start Quest Tomorrow" && button.interactable, LabelWait));
		Game.Tap(button);
		Assert.False(button.interactable);
		Assert.True(Game.RunUntil(() => label.text.StartsWith("Quest Starts In\n"), LabelWait));
		// Hours are not folded into days, so a start 26 hours away reads "26:05:09".
		Assert.Matches(@"^Quest Starts In\n\d+:\d\d:\d\d$", label.text);
		Assert.False(button.interactable);
		Assert.False(mainButton.activeSelf);
		IDictionary<string, object> row = Assert.Single(ParseServer.Rows("Quests"));
		Assert.Equal("IceWorld", row["providesKey"]);
		// The quest row keeps players as pointers in order, Bo then the player, each read back as
		// a dictionary with its objectId.
		Assert.Equal(new[] { bo, me }, ((IList<object>)row["players"]).Select(p => ((IDictionary<string, object>)p)["objectId"]));
		QuestModel quest = Assert.Single(QuestController.AllQuests.Quests);
		Assert.Same(quest, QuestController.CurrentQuest);
		Assert.Equal(QuestStatus.StartingTomorrow, quest.Status);

		// The minute's refresh saves the collection, so the next start knows the quest at once.
		Game.RunUntil(() => false, 60);
		// Set again before the restart so the game skips the tutorial, as in TeamAtTheGate.
		UserModel.CurrentUser.TutorialCheckpoint = 4;
		Game.Restart();
		Engine.Frame();
		Assert.Equal(row["objectId"], QuestController.CurrentQuest.ParseObjectId);
		// "Alf" is the player's own monster name.
		Assert.Equal(new[] { "Bo", "Alf" }, QuestController.CurrentQuest.Players.Select(p => p.MonsterName));
	}

	[Fact]
	public void AQuestEveryPlayerWalksToTheGoalEarnsTheKeyAndOpensTheGate()
	{
		TeamAtTheGate();
		// Bo's 5 of the goal of 10, split over two players, gives Bo's segment 0.25 and the team
		// 25%.
		ParseServer.PutRow("PublicUser", new Dictionary<string, object> { { "objectId", bo }, { "questFloobits", 5 } });
		// Started an hour ago and ending in 23 hours, so the quest is InProgress and the time left
		// reads 22:59:xx.
		string id = ParseServer.PutRow("Quests", new Dictionary<string, object> {
			{ "players", new List<object> { Pointer(bo), Pointer(me) } }, { "providesKey", "IceWorld" }, { "active", true },
			{ "startDate", DateTime.UtcNow.AddHours(-1) }, { "finishDate", DateTime.UtcNow.AddHours(23) }, { "playerFloobitGoal", 10 } });
		Assert.True(Game.RunUntil(() => QuestController.CurrentQuest?.Status == QuestStatus.InProgress, 90));
		Assert.Equal(id, QuestController.CurrentQuest.ParseObjectId);

		// The team screen shows the key quest: the countdown, and each member's share of the goal.
		OpenTeam();
		Assert.True(Game.RunUntil(() => label.text.StartsWith("Quest in Progress\nTime left: 2"), LabelWait));
		ProgressSegmentController progress = UnityEngine.Object.FindObjectOfType<ProgressSegmentController>();
		Assert.Equal(new[] { "Bo", "Alf" }, progress.layouts[1].users.Select(m => m.username.text));
		Assert.Equal(new[] { 0.25f, 0f }, progress.segments.Take(2).Select(s => s.GetProgress()));
		Assert.True(Game.RunUntil(() => progress.percentageText.text == "25%"));
		Assert.Null(GameObject.Find("PlayerListPanel"));

		// The player's quest steps go to Parse with its public data; Bo's come from Bo's device.
		UserModel.CurrentUser.PublicModel.QuestFloobits = 10.5f;
		// With Bo at 10 and the player at 10.5, every player meets the goal, so the quest succeeds
		// and the key is used.
		ParseServer.PutRow("PublicUser", new Dictionary<string, object> { { "objectId", bo }, { "questFloobits", 10 } });
		Assert.True(Game.RunUntil(() => Key(QuestKey.IceWorld), 90));
		Assert.Equal(QuestStatus.Succeeded, QuestController.AllQuests.Quests[0].Status);
		// The used key opens the gate, so the button offers a new quest again.
		Assert.False(JourneyController.IsStoppedAtGate);
		Assert.True(Game.RunUntil(() => label.text == "Start Quest Tomorrow", LabelWait));
	}

	/// <summary>
	/// p1 always has 11 of 10. A set Succeeded flag wins even before the start. Both players at the
	/// goal succeed at any time. Otherwise a quest before its start is StartingTomorrow, between
	/// start and finish InProgress, and after finish Failed.
	/// </summary>
	[Theory]
	[InlineData(false, 1, 2, 0, "StartingTomorrow")]
	[InlineData(true, 1, 2, 0, "Succeeded")]
	[InlineData(false, -1, 1, 9, "InProgress")]
	[InlineData(false, -1, 1, 10, "Succeeded")]
	[InlineData(false, -2, -1, 9, "Failed")]
	[InlineData(false, -2, -1, 10, "Succeeded")]
	public void ComputeStatusChecksSuccessThenStartThenFinish(bool succeeded, int startHours, int finishHours, float floobits, string status)
	{
		Game.Fresh();
		Game.Start();
		Engine.Frame();
		QuestModel quest = new QuestModel { StartDate = DateTime.Now.AddHours(startHours), FinishDate = DateTime.Now.AddHours(finishHours), PlayerFloobitGoal = 10, Succeeded = succeeded };
		quest.Players.Add(new PublicUserModel("p1") { QuestFloobits = 11 });
		quest.Players.Add(new PublicUserModel("p2") { QuestFloobits = floobits });
		quest.ComputeStatus();
		Assert.Equal(status, quest.Status.ToString());
	}

	[Fact]
	public void CountdownsFoldDaysIntoHours()
	{
		Game.Fresh();
		Game.Start();
		Engine.Frame();
		// 26h 5m 9.5s shows as "26:05:09", with the fraction dropped and days kept as hours; a
		// finish already past shows zeros.
		QuestModel quest = new QuestModel { StartDate = DateTime.Now.AddSeconds(26 * 3600 + 5 * 60 + 9.5), FinishDate = DateTime.Now.AddMinutes(-1) };
		Assert.Equal("26:05:09", quest.GetQuestStartCountDown());
		Assert.Equal("0:00:00", quest.GetQuestFinishCountDown());
	}

	[Fact]
	public void TheMinutesRefreshTakesParsesQuests()
	{
		Game.Fresh();
		Game.Start();
		Assert.True(Game.RunUntil(() => GamePodController.CurrentGamePod?.ParseObjectId != null));
		me = UserModel.CurrentUser.PublicModel.ParseObjectId;
		Func<DateTime, string> quest = start => ParseServer.PutRow("Quests", new Dictionary<string, object> {
			{ "players", new List<object> { Pointer(me) } }, { "providesKey", "IceWorld" }, { "active", true },
			{ "startDate", start }, { "finishDate", start.AddDays(1) }, { "playerFloobitGoal", 10 } });
		// "dropped" starts an hour before "kept", and the current quest is the earlier one.
		string dropped = quest(DateTime.UtcNow.AddHours(1)), kept = quest(DateTime.UtcNow.AddHours(2));
		Assert.True(Game.RunUntil(() => QuestController.AllQuests.Quests.Count == 2, 90));
		Assert.Equal(dropped, QuestController.CurrentQuest.ParseObjectId);

		// Marking it inactive makes the refresh remove it, while the new goal on "kept" must be
		// taken over.
		ParseServer.PutRow("Quests", new Dictionary<string, object> { { "objectId", dropped }, { "active", false } });
		ParseServer.PutRow("Quests", new Dictionary<string, object> { { "objectId", kept }, { "playerFloobitGoal", 20 } });
		string added = quest(DateTime.UtcNow.AddHours(-1));
		Assert.True(Game.RunUntil(() => QuestController.AllQuests.Quests.Count == 2 && QuestController.AllQuests.Quests.All(q => q.ParseObjectId != dropped), 90));
		Assert.Equal(new[] { kept, added }, QuestController.AllQuests.Quests.Select(q => q.ParseObjectId));
		Assert.Equal(20, QuestController.AllQuests.Quests[0].PlayerFloobitGoal);
		// "kept" starts within the day, so it is StartingTomorrow; "added" began an hour ago, so
		// it is InProgress.
		Assert.Equal(new[] { QuestStatus.StartingTomorrow, QuestStatus.InProgress }, QuestController.AllQuests.Quests.Select(q => q.Status));
		Assert.Contains(QuestController.CurrentQuest, QuestController.AllQuests.Quests);
	}
}
