/*
 * Drives the running game through the tutorial and through the monster's touch, tilt and shake
 * input. It checks progress in three ways: by PlayerPrefs keys the game sets, by the tutorial
 * state machine's current state (read by reflection), and by the monster Animator's parameters.
 * Tap and Tilt produce input that the game's own handlers receive. Game.RunUntil advances the loop
 * until its predicate holds or the time limit passes; a predicate of false is used only to let
 * time go by. Each test begins from Game.Fresh or Game.ReturningPlayer.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J19, J20: the tutorial; touch and tilt interactions.
/// </summary>
public class TutorialTests
{
	/// <summary>
	/// Reads the private machine field of the scene's TutorialController, then that object's
	/// currentState property, both by reflection. Tests can then assert on the type of the state
	/// the tutorial is in.
	/// </summary>
	static object TutorialState()
	{
		object machine = typeof(TutorialController).GetField("machine", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<TutorialController>());
		return machine.GetType().GetProperty("currentState").GetValue(machine);
	}

	/// <summary>
	/// One complete tap on mouse button 0. A frame runs after the press and another after the
	/// release, so the game's update loop sees the down and the up in separate frames.
	/// </summary>
	static void Tap()
	{
		Input.SimulateMouseButtonDown(0);
		Engine.Frame();
		Input.SimulateMouseButtonUp(0);
		Engine.Frame();
	}

	[Fact]
	public void NewPlayerGoesThroughTheTutorialToIdleAndASecondStartSkipsIt()
	{
		Game.Fresh();
		Game.Start();
		// Evolution stays off during the tutorial; the same controller reports okayToEvolve as
		// true only after the tutorial finishes, further down.
		Assert.True(Game.RunUntil(() => PlayerPrefs.HasKey("egg00")));
		Assert.False(UnityEngine.Object.FindObjectOfType<EvolutionController>().okayToEvolve);
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.")));

		// Three taps leave the Animator's EggTaps at 3, and the name entry appears within 10
		// seconds.
		Tap(); Tap(); Tap();
		Assert.Equal(3, GameObject.Find("monster").GetComponentInChildren<Animator>().GetInteger("EggTaps"));
		NameEntry entry = null;
		Assert.True(Game.RunUntil(() => (entry = UnityEngine.Object.FindObjectOfType<NameEntry>()) != null, 10));
		Assert.True(PlayerPrefs.HasKey("egg02"));
		entry.NameInput.text = "Blob";
		Game.Tap(entry.OkayButton);
		Assert.Equal("Blob", UserModel.CurrentUser.Monster.Name);

		Assert.True(Game.RunUntil(() => TutorialState() is TutorialMap, 2));
		Assert.True(PlayerPrefs.HasKey("home00"));
		// Five idle seconds do not set tracker00; only the tap on MainMapButton that follows does.
		Game.RunUntil(() => false, 5);
		Assert.False(PlayerPrefs.HasKey("tracker00"));
		Game.Tap("MainMapButton");
		Assert.True(Game.RunUntil(() => PlayerPrefs.HasKey("tracker00"), 1));
		// Leaving the tracker menu by its dismiss button brings the reminder back.
		Game.Tap("StepMeterButton");
		Game.Tap("DismissButton");
		Assert.True(Game.RunUntil(() => PlayerPrefs.HasKey("tracker01"), 1));
		Game.Tap("StepMeterButton");
		Assert.False(PlayerPrefs.HasKey("map01"));
		// Choosing a tracker in the menu is what sets map01.
		TrackerTests.Pick("Test Steps");
		Assert.True(PlayerPrefs.HasKey("map01"));

		// Five more idle seconds leave the tutorial in TutorialMap. The MonsterButton tap ends it:
		// TutorialFinished has fired by the time Game.Tap returns, the machine is in IdleState and
		// the checkpoint is 4.
		Game.RunUntil(() => false, 5);
		Assert.IsType<TutorialMap>(TutorialState());
		bool finished = false;
		UIEvents.instance.TutorialFinished += (s, e) => finished = true;
		Game.Tap("MonsterButton");
		Assert.True(finished);
		Assert.IsType<IdleState>(TutorialState());
		Assert.Equal(4, UserModel.CurrentUser.TutorialCheckpoint);
		Assert.True(UnityEngine.Object.FindObjectOfType<EvolutionController>().okayToEvolve);
		Assert.True(Game.RunUntil(() => PlayerPrefs.HasKey("calltoaction00"), 20));

		Game.RunUntil(() => false, 3);
		// After a restart the finished player skips the tutorial scene. The intro still raises
		// onTutorialFinished, no "Loading scene Tutorial" line is logged, and the chosen name is
		// kept.
		Game.Restart();
		bool unlocked = false;
		GlobalDispatcher.ui.intro.onTutorialFinished += () => unlocked = true;
		Assert.True(Game.RunUntil(() => unlocked, 5));
		Assert.False(Game.Logged("Loading scene Tutorial"));
		Assert.Equal("Blob", UserModel.CurrentUser.Monster.Name);
	}

	[Fact]
	public void TutorialReplayedForAFinishedPlayerEndsInIdleAfterTheName()
	{
		Game.Fresh();
		Game.Start();
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.")));
		// Checkpoint 4 is the value a completed tutorial leaves, as the first test shows, so this
		// player counts as finished before the restart.
		UserModel.CurrentUser.TutorialCheckpoint = 4;
		Game.Restart();
		// The scene asks for the tutorial anyway.
		MainScene.SetField(UnityEngine.Object.FindObjectOfType<IntroController>(), "doTutorialAnyway", true);
		Assert.True(Game.RunUntil(() => Game.Logged("Loading scene Tutorial") && PlayerPrefs.HasKey("egg00")));
		Tap(); Tap(); Tap();
		NameEntry entry = null;
		Assert.True(Game.RunUntil(() => (entry = UnityEngine.Object.FindObjectOfType<NameEntry>()) != null, 10));
		entry.NameInput.text = "Blob";
		Game.Tap(entry.OkayButton);
		// For a player already at checkpoint 4, confirming the name goes straight to IdleState,
		// where a new player would reach TutorialMap.
		Assert.True(Game.RunUntil(() => TutorialState() is IdleState, 2));
	}

	[Fact]
	public void UntappedEggBreaksBySelfAfterTheReminder()
	{
		Game.Fresh();
		Game.Start();
		Assert.True(Game.RunUntil(() => PlayerPrefs.HasKey("egg00")));
		// With no taps, the name entry must appear between 22.5 and 23.0 seconds after egg00: 5 +
		// 10 + 6.5 seconds plus a margin of 1 to 1.5. EggTaps still ends at 3, as if the egg had
		// been tapped three times.
		float begun = Time.time;
		Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectOfType<NameEntry>() != null, 30));
		Assert.True(PlayerPrefs.HasKey("egg01"));
		Assert.InRange(Time.time - begun, 5f + 10f + 6.5f + 1f, 5f + 10f + 6.5f + 1.5f);
		Assert.Equal(3, GameObject.Find("monster").GetComponentInChildren<Animator>().GetInteger("EggTaps"));
	}

	static Animator Monster()
	{
		// Here the Animator comes from MonsterAvatarController.MonsterAnimator, whereas the first
		// test takes the first Animator among the monster's children.
		return GameObject.Find("monster").GetComponent<MonsterAvatarController>().MonsterAnimator;
	}

	[Fact]
	public void GesturesSetTheirTriggersAndRaiseTheInteraction()
	{
		Game.ReturningPlayer();
		List<InteractionController.Interaction> raised = new List<InteractionController.Interaction>();
		InteractionController.GenericInteractionEvent += raised.Add;
		// Swipes up, down-left and right, a slow drag (no gesture) and a finger resting a second.
		Game.Touch(0.2f, new Vector2(500, 500), new Vector2(500, 900));
		Game.Touch(0.2f, new Vector2(500, 900), new Vector2(200, 600));
		Game.Touch(0.2f, new Vector2(300, 500), new Vector2(700, 500));
		// This 2-second drag covers the same 400 pixels as the first swipe but raises nothing, so
		// only four interactions are recorded from five touches.
		Game.Touch(2f, new Vector2(500, 500), new Vector2(500, 900));
		Game.Touch(1f, new Vector2(500, 500));
		Assert.Equal(new[] { InteractionController.Interaction.SwipeUp, InteractionController.Interaction.SwipeDownLeft, InteractionController.Interaction.SwipeRight, InteractionController.Interaction.LongPress }, raised);
		foreach (string trigger in new[] { "SwipeUp", "SwipeDownLeft", "SwipeRight", "LongPress" })
		{
			Assert.True(Monster().GetBool(trigger));
		}

		// A shake (the device's acceleration) sets "Shake" only when it lasts past three seconds.
		Input.acceleration = new Vector3(0f, 0.5f, 0f);
		// 2.5 seconds of shaking followed by 4 seconds at rest does not set Shake. Shaking again
		// must set it within 3.2 seconds, which shows the first 2.5 seconds were not carried over.
		Game.RunUntil(() => false, 2.5f);
		// Back at rest (gravity alone, as a phone without a gyroscope reads it).
		Input.acceleration = Vector3.down;
		Game.RunUntil(() => false, 4f);
		Assert.False(Monster().GetBool("Shake"));
		Input.acceleration = new Vector3(0f, 0.5f, 0f);
		Assert.True(Game.RunUntil(() => Monster().GetBool("Shake"), 3.2f));
		Assert.Contains(InteractionController.Interaction.Shake, raised);
	}

	/// <summary>
	/// The tilt sensor's report of a direction, as TiltController raises it.
	/// </summary>
	static void Tilt(TiltController.TiltDirection direction)
	{
		// Calls TiltController's private static OnTilted with event args for the given direction,
		// so the tilt handlers run without any sensor input.
		typeof(TiltController).GetMethod("OnTilted", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new TiltControllerEventArgs(direction) });
	}

	/// <summary>
	/// Returning to centre after 0.3 seconds gives SnapBack and after 0.6 seconds gives TiltBack.
	/// Either follows the TiltForward raised by the forward tilt and sets an Animator bool named
	/// after the interaction.
	/// </summary>
	[Theory]
	[InlineData(0.3f, InteractionController.Interaction.SnapBack)]
	[InlineData(0.6f, InteractionController.Interaction.TiltBack)]
	public void ForwardTiltBackToCentreWithinHalfASecondIsSnapBack(float seconds, InteractionController.Interaction expected)
	{
		Game.ReturningPlayer();
		List<InteractionController.Interaction> raised = new List<InteractionController.Interaction>();
		InteractionController.GenericInteractionEvent += raised.Add;
		Tilt(TiltController.TiltDirection.forward);
		Game.RunUntil(() => false, seconds);
		Tilt(TiltController.TiltDirection.center);
		Assert.Equal(new[] { InteractionController.Interaction.TiltForward, expected }, raised);
		Assert.True(Monster().GetBool(expected.ToString()));
	}

	[Fact]
	public void EachDisableNeedsItsEnableAndTheAllowedMaskIsKept()
	{
		Game.ReturningPlayer();
		int swipes = 0;
		InteractionController.GenericInteractionEvent += i => swipes++;
		void Swipe() { Game.Touch(0.2f, new Vector2(500, 500), new Vector2(500, 900)); }

		// Disables are counted: after two disables and one enable, a swipe still raises nothing,
		// and it takes the second enable before swipes reaches 1.
		GlobalDispatcher.monster.to.disableInteraction();
		GlobalDispatcher.monster.to.disableInteraction();
		GlobalDispatcher.monster.to.enableInteraction();
		Swipe();
		Assert.Equal(0, swipes);
		GlobalDispatcher.monster.to.enableInteraction();
		Swipe();
		Assert.Equal(1, swipes);
		// Extra enables do not bank: one disable still stops it.
		GlobalDispatcher.monster.to.enableInteraction();
		GlobalDispatcher.monster.to.disableInteraction();
		Swipe();
		Assert.Equal(1, swipes);
		GlobalDispatcher.monster.to.enableInteraction();

		InteractionController interaction = InteractionController.instance;
		interaction.SetInteractionAllowable(InteractionController.Interaction.SwipeUp, false);
		// Disallowing SwipeUp clears its bit in the persisted InteractionsMap value. The swipe
		// still raises the generic event (swipes becomes 2) but no longer sets the SwipeUp
		// trigger.
		Assert.Equal(0, PlayerPrefs.GetInt("InteractionsMap") & (int)InteractionController.Interaction.SwipeUp);
		Monster().ResetTrigger("SwipeUp");
		Swipe();
		Assert.Equal(2, swipes);
		Assert.False(Monster().GetBool("SwipeUp"));
		// SetOnlyInteraction narrows the allowed set for a time. RestoreInteractionMap brings back
		// the saved mask, in which SwipeUp is still disallowed.
		interaction.SetOnlyInteraction(InteractionController.Interaction.Tap);
		Assert.False(interaction.IsInteractionAllowed(InteractionController.Interaction.SwipeDown));
		interaction.RestoreInteractionMap();
		Assert.True(interaction.IsInteractionAllowed(InteractionController.Interaction.SwipeDown));
		Assert.False(interaction.IsInteractionAllowed(InteractionController.Interaction.SwipeUp));
	}
}
