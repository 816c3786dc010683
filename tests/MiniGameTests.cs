/*
 * Plays the apple-throwing and gesture mini-games through simulated swipes, taps and physics
 * triggers. It checks scores, apple counts, dialogs, saved levels and the cleanup after a game
 * ends. Most tests set an apple count, throw with an upward swipe, and let Hit place the apple at
 * a chosen offset from the target before raising its trigger by hand, so each score follows from a
 * known entry point. The gesture tests first take a new player through the tutorial, after which
 * the game is offered. They then check that winning it by the right touch lets taps count as an
 * interaction after a restart.
 */
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J21, J22: the apple throw and the gesture game, started through MiniGamesController.
/// </summary>
public class MiniGameTests
{
	static AppleMiniGame Apple => Object.FindObjectOfType<AppleMiniGame>();
	static MiniGamesController Games => Object.FindObjectOfType<MiniGamesController>();
	static Animator Monster => MonsterAvatarController.InstantiatedAvatar.GetComponent<Animator>();
	/// <summary>
	/// True when any floating score label shows exactly this text, such as "50 POINTS" or "MISS!".
	/// </summary>
	static bool Shown(string text) => Object.FindObjectsOfType<FadingScoreScript>().Any(f => f.ScoreDisplay.text == text);

	static void StartGame()
	{
		Game.Fresh();
		Game.Start();
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.") && MonsterStateController.monsterStateMachine != null));
		// Ten apples, so a test's throws are not stopped by an empty supply.
		UserModel.CurrentUser.AppleCount = 10;
	}

	/// <summary>A swipe up on the screen; the apple it threw.</summary>
	static GameObject Throw()
	{
		// An upward drag over 0.3 s from the lower screen to the upper; the reverse direction only
		// pulls the apple back.
		Game.Touch(0.3f, new Vector2(540, 300), new Vector2(560, 1100));
		// Null when no apple was thrown, as when the player has none left.
		return Object.FindObjectsOfType<ApplePhysicsScript>().LastOrDefault(a => a.thrown)?.gameObject;
	}

	/// <summary>The physics engine's part: the apple enters the target this far from its centre.</summary>
	static void Hit(GameObject apple, float x, float y)
	{
		AppleTargetCollisionScript target = Object.FindObjectOfType<AppleTargetCollisionScript>();
		// The apple is moved to the chosen offset from the target's centre first, since the score
		// depends on where it enters.
		apple.transform.position = target.TargetImage.transform.position + new Vector3(x, y, 0f);
		// Raising OnTriggerEnter through SendMessage takes the place of the physics contact.
		target.SendMessage("OnTriggerEnter", apple.GetComponent<Collider>());
	}

	[Fact]
	public void AnAppleGameRoundThrowsScoresMissesAndEnds()
	{
		// The main screen's buttons show once the tutorial is done.
		Game.ReturningPlayer();
		Assert.True(Game.RunUntil(() => MonsterStateController.monsterStateMachine != null));
		UserModel.CurrentUser.AppleCount = 10;
		// evolution stays null until AllowEvolution is raised: the game start raises it with false
		// and the quit with true. lifeEventRan records whether the life event queued during play
		// has run.
		bool? evolution = null, lifeEventRan = false;
		GlobalDispatcher.monster.to.AllowEvolution += allowed => evolution = allowed;
		Game.Tap("AppleButton");
		Assert.True(Apple.GameStartDialog.IsVisible());
		Game.Tap("AppleGameStartButton");
		Assert.Equal(MiniGame.GameState.Playing, Apple.CurrentState);
		Assert.False(Apple.GameStartDialog.IsVisible());
		Assert.False(evolution);
		// Two seconds pass before the first touch. The life event queued next must then wait for
		// the game's end.
		Game.RunUntil(() => false, 2f);
		LifeEventManager.QueueLifeEvent(() => lifeEventRan = true, 1f, "test");
		// A finger drawn down the screen only pulls the apple back: no throw.
		Game.Touch(0.3f, new Vector2(540, 1100), new Vector2(540, 300));
		Assert.Equal(10, UserModel.CurrentUser.AppleCount);

		GameObject missed = Throw();
		// The upward swipe launched the apple, so it has a velocity.
		Assert.NotEqual(Vector3.zero, missed.GetComponent<Rigidbody>().velocity);
		Object.FindObjectOfType<AppleMissDetectorScript>().SendMessage("OnTriggerEnter", missed.GetComponent<Collider>());
		Assert.True(Shown("MISS!"));
		Transform miss = Object.FindObjectsOfType<FadingScoreScript>().First(f => f.ScoreDisplay.text == "MISS!").transform;
		// The MISS label grows past 1.5 times its size within 1.5 s.
		Assert.True(Game.RunUntil(() => miss.localScale.x > 1.5f, 1.5f));

		// An entry 0.1 above the centre scores 50 and wins the round.
		Hit(Throw(), 0f, 0.1f);
		Assert.True(Shown("50 POINTS"));
		Assert.True(Monster.GetBool("EatApple"));
		Assert.Equal("YOU WON!", Apple.GameWinMessage.text);
		// The win's reward: apples dropped to pick up.
		Assert.NotEmpty(Object.FindObjectsOfType<ApplePickupScript>());
		Game.RunUntil(() => false, 2f);
		// Unity's == null is true for a destroyed object, so this checks that the missed apple was
		// removed within those two seconds.
		Assert.True(missed == null);
		// The life event queued during play is still held back.
		Assert.False(lifeEventRan);

		Game.Tap("AppleGameQuitButton");
		Assert.True(Apple.QuitDialog.IsVisible());
		Game.Tap("AppleGameQuitYesButton");
		Assert.False(Apple.QuitDialog.IsVisible());
		Assert.Equal(MiniGame.GameState.Over, Apple.CurrentState);
		Assert.True(evolution);
		// Once the game is over, evolution is allowed again and the held life event runs within a
		// second.
		Assert.True(Game.RunUntil(() => lifeEventRan == true, 1f));
	}

	/// <summary>A returning player (the main screen's buttons show) starts the game from the apple button.</summary>
	static void StartFromTheButton(int apples)
	{
		Game.ReturningPlayer();
		Assert.True(Game.RunUntil(() => MonsterStateController.monsterStateMachine != null));
		UserModel.CurrentUser.AppleCount = apples;
		Game.Tap("AppleButton");
		Game.Tap("AppleGameStartButton");
		Game.RunUntil(() => false, 2f);
	}

	[Fact]
	public void ThrowsStopWhenNoApplesAreLeftAndTheGameOverDialogGoesOnItsButton()
	{
		// With one apple, the second throw finds none, so only one apple flies and the count ends
		// at zero.
		StartFromTheButton(1);
		Throw();
		Throw();
		Assert.Equal(0, UserModel.CurrentUser.AppleCount);
		Assert.Single(Object.FindObjectsOfType<ApplePhysicsScript>(), a => a.thrown);
		Assert.True(Game.RunUntil(() => Apple.GameOverDialog.IsVisible(), 3f));

		Game.Tap("AppleGameOverButton");
		Assert.False(Apple.GameOverDialog.IsVisible());
		// More apples come, and go: the dialog comes again.
		UserModel.CurrentUser.AppleCount = 1;
		// Topping the supply up to one and throwing it empties it again, and the game-over dialog
		// comes back.
		Throw();
		Assert.True(Game.RunUntil(() => Apple.GameOverDialog.IsVisible(), 3f));
		Game.Tap("AppleGameOverButton");
		Game.Tap("AppleGameQuitButton");
		Game.Tap("AppleGameQuitYesButton");
		Game.RunUntil(() => false, 2.5f);
		// After the quit and 2.5 s, no menu is left open.
		Assert.Equal(0, MenuVisibility.NumMenusVisible);
		// The camera is back where it was before the game.
		Assert.True(Vector3.Distance(new Vector3(0f, 0f, -10f), Camera.main.transform.position) < 1e-3f);
	}

	[Fact]
	public void AGameStartedWithNoApplesThrowsNone()
	{
		StartFromTheButton(0);
		// With no apples, the swipe throws nothing and the count stays at zero.
		Assert.Null(Throw());
		Assert.Equal(0, UserModel.CurrentUser.AppleCount);
	}

	[Theory]
	[InlineData(0f, 0.2f, 50, "EatApple")]
	[InlineData(0f, 0.6f, 20, "AppleUp")]
	[InlineData(0f, 1.5f, 60, "AppleUp")]
	[InlineData(0.5f, 0.5f, 5, "AppleLeft")]
	[InlineData(0.6f, 0f, 10, "AppleLeft")]
	[InlineData(-1.5f, 0f, 15, "AppleRight")]
	[InlineData(0.8f, -1.5f, 30, "AppleDown")]
	[InlineData(0f, -1.5f, 5, "AppleDown")]
	public void AHitScoresByItsRingAndAngle(float x, float y, int points, string trigger)
	{
		StartGame();
		Games.StartMiniGame(Apple);
		Game.RunUntil(() => false, 2f);
		// Offsets map to scores by ring and angle. 0.2 above the centre scores 50 and 0.6 above
		// scores 20. At 1.5 from the centre the score is 60 above, 15 at x −1.5 and 5 below. A
		// positive x plays AppleLeft and a negative one AppleRight.
		Hit(Throw(), x, y);
		Assert.True(Shown(points + " POINTS"));
		// The score line starts with the points and the single throw that earned them.
		Assert.StartsWith(points + " with 1", Apple.ScoreDisplay.text);
		Assert.True(Monster.GetBool(trigger));
	}

	[Theory]
	[InlineData(0, "Get at least 50 points in as few throws as possible", false)]
	[InlineData(2, "Get exactly 60 points in as few throws as possible", true)]
	[InlineData(7, "Get exactly 60 points in as few throws as possible", true)]
	public void TheAppleGameReadsItsLevelFromTheLevelData(int level, string goal, bool precision)
	{
		Game.Fresh();
		// The saved level is set before the start, so the game reads it while it loads.
		PlayerPrefs.SetInt("AppleGameSavedLevel", level);
		Game.Start();
		Assert.True(Game.RunUntil(() => Apple != null && Apple.LaunchDialog.text != ""));
		Assert.Equal(goal, Apple.LaunchDialog.text);
		// Levels 2 and 7 share the "exactly 60" goal and switch on the precision mode. Level 0
		// asks for at least 50 and leaves it off.
		Assert.Equal(precision, Apple.PrecisionMode.activeSelf);
	}

	[Fact]
	public void EveryThirdWinLevelsUpAndTheLevelAndPlaysAreKept()
	{
		StartGame();
		Games.StartMiniGame(Apple);
		for (int win = 0; win < 3; win++)
		{
			Assert.True(Game.RunUntil(() => Apple.CurrentState == MiniGame.GameState.Playing, 6f));
			// Half a second of play passes after each reset before the throw.
			Game.RunUntil(() => false, 0.5f);
			Hit(Throw(), 0f, 0.1f);
			// A win puts the game in Resetting before the next round.
			Assert.Equal(MiniGame.GameState.Resetting, Apple.CurrentState);
		}
		// The third win raises the saved level from 0 to 1.
		Assert.True(Game.RunUntil(() => PlayerPrefs.GetInt("AppleGameSavedLevel") == 1, 3f));
		Apple.EndGame(true);
		// Ending the game counts one play in the saved plays.
		Assert.Equal(1, PlayerPrefs.GetInt("AppleGameSavedPlays"));

		Game.Restart();
		Assert.True(Game.RunUntil(() => Apple != null && Apple.LaunchDialog.text != ""));
		// Level and plays come back from PlayerPrefs after the restart, and level 1's goal asks
		// for 100 points.
		Assert.Equal((1, 1), (Apple.CurrentLevel, Apple.TimesPlayed));
		Assert.Equal("Get at least 100 points in as few throws as possible", Apple.LaunchDialog.text);
	}

	[Fact]
	public void ADisabledGameDoesNotStart()
	{
		StartGame();
		Apple.GameEnabled = false;
		UIEvents.instance.OnLaunchAppleMiniGame();
		// Neither the launch event nor a direct start opens a disabled game.
		Games.StartMiniGame(Apple);
		Assert.False(Apple.GameStartDialog.IsVisible());
		Assert.Equal(MiniGame.GameState.NotPlaying, Apple.CurrentState);
	}

	/// <summary>A new player through the tutorial, as TutorialTests plays it (the egg left to hatch by itself).</summary>
	static void ThroughTheTutorial()
	{
		Game.Fresh();
		Game.Start();
		NameEntry entry = null;
		// Waits up to 40 s for the name entry to appear and the login to finish.
		Assert.True(Game.RunUntil(() => (entry = Object.FindObjectOfType<NameEntry>()) != null && Game.Logged("Logged in."), 40f));
		entry.NameInput.text = "Blob";
		Game.Tap(entry.OkayButton);
		Game.RunUntil(() => false, 5f);
		Game.Tap("MainMapButton");
		// Waits for the tracker00 key to be stored before the step meter is opened.
		Assert.True(Game.RunUntil(() => PlayerPrefs.HasKey("tracker00"), 1f));
		Game.Tap("StepMeterButton");
		TrackerTests.Pick("Test Steps");
		Game.RunUntil(() => false, 5f);
		Game.Tap("MonsterButton");
		// The tutorial ends at checkpoint 4.
		Assert.Equal(4, UserModel.CurrentUser.TutorialCheckpoint);
	}

	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public void TheGestureGameOfferedAfterTheTutorialIsWonByItsTrickAndLostByAnother(bool laterStart, bool trick)
	{
		ThroughTheTutorial();
		GestureMiniGame gesture = Object.FindObjectOfType<GestureMiniGame>();
		// After the tutorial the game waits in PreGame with its interface shown.
		Assert.True(Game.RunUntil(() => gesture.CurrentState == MiniGame.GameState.PreGame && gesture.UI.IsVisible(), 30f));
		if (laterStart)
		{
			// A later start within the offer's five minutes brings it back on the alternate button.
			Game.Restart();
			gesture = Object.FindObjectOfType<GestureMiniGame>();
			// The resumed offer shows the alternate button within 10 s.
			Assert.True(Game.RunUntil(() => gesture.AltButton.gameObject.activeSelf, 10f));
			Game.Tap(gesture.AltButton);
		}
		else Game.Tap(gesture.StartButton);
		// The intro dialog, then the countdown; a swipe is not the trick, a tap (off the monster) is.
		Assert.True(Game.RunUntil(() => gesture.CurrentState == MiniGame.GameState.Playing, 12f));
		// An upward swipe at the left edge of the screen, which does not win.
		Game.Touch(0.2f, new Vector2(100, 300), new Vector2(100, 900));
		// The winning tap, low on the screen at (100, 1800).
		if (trick) Game.Touch(0.1f, new Vector2(100, 1800));
		Assert.True(Game.RunUntil(() => gesture.Header.text == (trick ? "YOU DID IT!" : "TRY AGAIN!"), 12f));

		Game.Restart();
		// After a restart, taps count as an interaction only for a player who won.
		Assert.Equal(trick, InteractionController.instance.IsInteractionAllowed(InteractionController.Interaction.Tap));
	}

	[Fact]
	public void AnOfferMadeToAnAmoebaIsNotResumedForWhatItEvolvedInto()
	{
		ThroughTheTutorial();
		GestureMiniGame gesture = Object.FindObjectOfType<GestureMiniGame>();
		Assert.True(Game.RunUntil(() => gesture.CurrentState == MiniGame.GameState.PreGame, 30f));
		// It evolves within the offer's five minutes; the tap it was offered is an amoeba's trick.
		UserModel.CurrentUser.Monster.Model = EvolutionController.MonsterModel.MINI;
		Game.Restart();
		gesture = Object.FindObjectOfType<GestureMiniGame>();
		Game.RunUntil(() => false, 5f);
		// Even after five seconds, the alternate button stays hidden and the game does not start.
		Assert.False(gesture.AltButton.gameObject.activeSelf);
		Assert.Equal(MiniGame.GameState.NotPlaying, gesture.CurrentState);
	}

	[Fact]
	public void TheGestureGameStartsWhenItsCountdownIsDoneAfterItsMessages()
	{
		StartGame();
		GestureMiniGame gesture = Object.FindObjectOfType<GestureMiniGame>();
		// The countdown's done time is set to 4 s, and the game still reaches Playing within 15 s,
		// after its messages.
		gesture.RSG.DoneTime = 4f;
		Games.StartMiniGame(gesture);
		Assert.True(Game.RunUntil(() => gesture.CurrentState == MiniGame.GameState.Playing, 15f));
	}
}
