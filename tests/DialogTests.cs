/*
 * Each test builds its situation through Game, which resets the statics and the data folder, and
 * then checks what appears in the scene by polling FindObjectsOfType and GameObject.Find. Time
 * moves only through Game.RunUntil, Engine.Frame and the taps, so every number of seconds given is
 * game time. RunUntil(() => false, n) is used only to let n game seconds pass.
 */
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J23, J24, J25: reward bubbles and coins; dialogs from the dialog file and their queue; push messages.
/// </summary>
public class DialogTests
{
	[Fact]
	public void AwardedCoinsComeAsBubblesAndPoppedOnesReachTheUserAndTheCounter()
	{
		Game.ReturningPlayer();
		int enabled = 0;
		// Counts each raise of enableInteraction; the last wait needs at least one before it
		// succeeds.
		GlobalDispatcher.monster.to.enableInteraction += () => enabled++;
		// The coin sum asserted below is 100, and the apple test passes 0, 1, so the two numbers
		// are read here as coins, then apples.
		GlobalDispatcher.ui.bubbleSystem.doMonsterReward("Well walked!", 100, 0);
		Assert.True(Game.RunUntil(() => Object.FindObjectsOfType<GenericSpeechBubbleScript>().Any(b => b.DisplayText.text == "Well walked!"), 1));
		BubbleParticle[] shown = null;
		// The lambda assigns shown on every poll, so after it succeeds shown holds the bubbles
		// whose mesh child was active at that moment.
		Assert.True(Game.RunUntil(() => (shown = Object.FindObjectsOfType<BubbleParticle>().Where(b => b.transform.Find("hm_bubbble_mesh").gameObject.activeSelf).ToArray()).Length > 0, 5));
		BubbleParticle tapped = shown.First(b => b.coins > 0);
		// The sum runs over every bubble, shown or not, so the 100 coins may be split among
		// several bubbles.
		Assert.Equal(100, Object.FindObjectsOfType<BubbleParticle>().Sum(b => b.coins));

		// It floats into the view area (the physics' part), then a finger pokes it.
		tapped.SendMessage("OnTriggerEnter", GameObject.Find("BubbleViewArea").GetComponent<Collider>());
		// The bubble's world position is turned into screen coordinates so the simulated press
		// lands on it; the single Frame lets the press be handled before the mesh is checked.
		Input.mousePosition = Camera.main.WorldToScreenPoint(tapped.transform.position);
		Input.SimulateMouseButtonDown(0);
		Engine.Frame();
		Assert.False(tapped.transform.Find("hm_bubbble_mesh").gameObject.activeSelf);

		// Up to 30 game seconds for the popped coins to reach the user's count and for interaction
		// to come back.
		Assert.True(Game.RunUntil(() => UserModel.CurrentUser.CoinCount == 100 && enabled > 0, 30));
		Assert.Equal("100", GameObject.Find("TotalCoinsLabel").GetComponent<UnityEngine.UI.Text>().text);
	}

	[Fact]
	public void AnAwardedAppleFliesToTheAppleButtonAndGoes()
	{
		Game.ReturningPlayer();
		GlobalDispatcher.ui.bubbleSystem.doMonsterReward("An apple!", 0, 1);
		// Its bubble pops by itself when its time is up.
		static bool Flying() => Object.FindObjectsOfType<UnityEngine.UI.Image>().Any(i => i.name.StartsWith("AppleAward"));
		// The first wait allows 10 seconds for the apple image to appear; after that it must be
		// gone within 2 seconds.
		Assert.True(Game.RunUntil(Flying, 10));
		Assert.True(Game.RunUntil(() => !Flying(), 2));
	}

	[Fact]
	public void StepGainDropsApplesByItsTierAtMostOnceAnHour()
	{
		Game.ReturningPlayer();
		// A step update as StepCalculator reports it: 1200 steps in the last hour, no average yet.
		var gain = new StepCalculator.StepCalculatorEventArgs(5000, 10000, 50, 60, 1200, 0, 0, 0);
		LootDropController.instance.CalculateLootDrop(null, gain);
		Assert.True(Game.RunUntil(() => Object.FindObjectsOfType<ApplePickupScript>().Length > 0, 21));
		// The number of apples dropped is not fixed, so only a range of 8 to 11 is checked.
		Assert.InRange(Object.FindObjectsOfType<ApplePickupScript>().Length, 8, 11);
		Assert.Equal(1, PlayerPrefs.GetInt("loot001"));
		Assert.Equal(1, PlayerPrefs.GetInt("NumLootDrops"));
		Assert.True(PlayerPrefs.HasKey("LastLootDrop"));

		// The first drop's apples are removed so that the check below sees only what a second drop
		// would add.
		Object.FindObjectsOfType<ApplePickupScript>().ToList().ForEach(Object.Destroy);
		LootDropController.instance.CalculateLootDrop(null, gain);
		// 21 game seconds pass with no new apples and NumLootDrops still at 1, because far less
		// than an hour has passed since LastLootDrop.
		Game.RunUntil(() => false, 21);
		Assert.Empty(Object.FindObjectsOfType<ApplePickupScript>());
		Assert.Equal(1, PlayerPrefs.GetInt("NumLootDrops"));
	}

	[Fact]
	public void StreakDialogShowsTheNameCountsQueuesAndStopsAtItsLimit()
	{
		Game.ReturningPlayer();
		// Each dialog that shows raises this count by one: it is 2 after the first shows, while
		// the second is still queued, and 3 once the second shows; at 3, a further request returns
		// null.
		PlayerPrefs.SetInt("streak001", 1);
		float start = Time.time;
		var first = (GenericSpeechBubbleScript)DialogController.instance.ShowDialogForID("streak001");
		var second = (GenericSpeechBubbleScript)DialogController.instance.ShowDialogForID("streak001");
		Assert.Equal("Alf loves your walking streak!", first.DisplayText.text);
		Assert.True(first.gameObject.activeSelf);
		Assert.False(second.gameObject.activeSelf);
		Assert.Equal(2, PlayerPrefs.GetInt("streak001"));

		// The second dialog shows only once the first has gone, at least 5 game seconds after the
		// start.
		Assert.True(Game.RunUntil(() => second.gameObject.activeSelf, 6));
		Assert.True(Time.time - start >= 5f);
		Assert.Equal(3, PlayerPrefs.GetInt("streak001"));
		Assert.Null(DialogController.instance.ShowDialogForID("streak001"));
	}

	[Fact]
	public void QueuedDialogsShowNewestRequestFirstAndPushedOnesLastAsEachIsDismissed()
	{
		Game.ReturningPlayer();
		DialogController dialogs = DialogController.instance;
		List<string> hidden = new List<string>();
		// The event passes each hidden dialog's id, so hidden keeps the order in which they were
		// hidden.
		DialogController.GenericDialogHidden += hidden.Add;
		DialogBase narrator = dialogs.ShowDialogForID("map03");
		var pushed = GenericSpeechBubbleScript.CreateDialogInstance(dialogs.SpeechBubbleLeftPrefab, "pushed", 2f);
		pushed.DialogID = "pushed";
		dialogs.AddExternalDialog(pushed);
		dialogs.ShowDialogForID("streak001");
		var mood = (GenericSpeechBubbleScript)dialogs.ShowDialogForID("moodtutorial01");
		// After a second the narrator is still up, so the three requests and the pushed dialog are
		// all waiting behind it.
		Game.RunUntil(() => false, 1);
		Assert.True(narrator.gameObject.activeSelf);

		// A tap hides the scene's narrator; the newest request shows next, and its button closes it.
		Input.SimulateMouseButtonDown(0);
		Assert.True(Game.RunUntil(() => mood.gameObject.activeSelf, 1));
		Assert.False(narrator.gameObject.activeSelf);
		Game.RunUntil(() => false, 1);
		Game.Tap(mood.MainDialog.GetComponent<UnityEngine.UI.Button>());
		// No further taps are given: streak001 and pushed have to leave by themselves within 10
		// seconds.
		Assert.True(Game.RunUntil(() => hidden.Count == 4, 10));
		Assert.Equal(new[] { "map03", "moodtutorial01", "streak001", "pushed" }, hidden);

		// The scene's narrator shows again and is hidden once.
		dialogs.ShowDialogForID("map03");
		Input.SimulateMouseButtonDown(0);
		Game.RunUntil(() => false, 1);
		// One tap on the narrator adds a single map03 to the list.
		Assert.Equal(new[] { "map03", "moodtutorial01", "streak001", "pushed", "map03" }, hidden);
	}

	[Fact]
	public void YesNoModalAnswersThroughItsButtonsAndGoes()
	{
		// Fresh and Start without waiting for a login: the modal does not need a returning player.
		Game.Fresh();
		Game.Start();
		List<bool> answers = new List<bool>();
		foreach (bool yes in new[] { true, false })
		{
			var modal = GenericExpandingYesNoModal.CreateDialogInstance("Team invite", "Alf invited you to their team. Join?", "Yes", "No", answers.Add);
			modal.ShowDialog();
			Game.RunUntil(() => false, 0.5f);
			// The button paths name the prefab's clone; each modal is gone before the next is
			// made, so Find reaches only the current one.
			Game.Tap(yes ? "GenericYesNoPrefab(Clone)/YesButton" : "GenericYesNoPrefab(Clone)/NoButton");
			// modal == null becomes true once Unity has destroyed the modal's object.
			Assert.True(Game.RunUntil(() => modal == null, 1));
		}
		Assert.Equal(new[] { true, false }, answers);
	}

	[Fact]
	public void PushMessageShowsAsASpeechBubbleForTenSeconds()
	{
		Game.ReturningPlayer();
		HMNotificationServices.AllowRemoteNotifications();
		ParsePush.SimulateReceived(new Dictionary<string, object> { { "message", "Your team walked 10,000 steps!" } });
		GenericSpeechBubbleScript bubble = null;
		Assert.True(Game.RunUntil(() => (bubble = Object.FindObjectsOfType<GenericSpeechBubbleScript>().FirstOrDefault(b => b.gameObject.activeSelf)) != null, 1));
		Assert.Equal("Your team walked 10,000 steps!", bubble.DisplayText.text);
		float shownAt = Time.time;
		Assert.True(Game.RunUntil(() => bubble == null, 12));
		// The bubble must disappear between 10 and 10.5 game seconds after it was first seen; the
		// half second leaves room for the frame it was spotted in and the polling.
		Assert.InRange(Time.time - shownAt, 10f, 10.5f);
	}

	[Fact]
	public void AResumeShowsThePushTheDeviceStashedAndOtherwiseNothing()
	{
		Game.ReturningPlayer();
		// The push helper that stashes a push is Android's.
		Application.platform = RuntimePlatform.Android;
		HMNotificationServices.AllowRemoteNotifications();
		// A resume with nothing stashed must log no exception and show no bubble.
		Engine.SetPause(false);
		Game.RunUntil(() => false, 1);
		Assert.False(Game.Logged("Exception"));
		Assert.DoesNotContain(Object.FindObjectsOfType<GenericSpeechBubbleScript>(), b => b.gameObject.activeSelf);

		// SetResult fixes what the Java call getStashedPushMessage returns: a JSON object with a
		// message field, which the next resume shows.
		AndroidJavaObject.SetResult("getStashedPushMessage", "{\"message\": \"Bo joined your team!\"}");
		Engine.SetPause(false);
		Assert.True(Game.RunUntil(() => Object.FindObjectsOfType<GenericSpeechBubbleScript>().Any(b => b.gameObject.activeSelf && b.DisplayText.text == "Bo joined your team!"), 1));
	}

	[Theory]
	[InlineData("", 2f)]
	[InlineData("Fourteen chars", 2f)]
	[InlineData("Fifteen chars!!", 3f)]
	[InlineData("A message of forty-four characters, exactly.", 4f)]
	public void BubbleMessageStaysTwoSecondsAndOneMorePerFifteenCharacters(string message, float seconds)
	{
		// displayTime is 2 plus one second for each full 15 characters: 14 characters give 2 + 0 =
		// 2, 15 give 3, and 44 give 2 + 2 = 4.
		Assert.Equal(seconds, new BubbleMessageObject(message).displayTime);
		// With 9 as the sixth argument, displayTime is 9 whatever the message, so the length rule
		// holds only for the one-argument constructor.
		Assert.Equal(9f, new BubbleMessageObject(message, false, true, 1f, 1f, 9f, 0.5f).displayTime);
	}
}
