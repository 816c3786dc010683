/*
 * Checks the walking journey against worked numbers. Steps stop at the 40-floobit IceWorld gate
 * until its key is earned and used. Progress and arrival time follow from the floobit count. The
 * door, balloons and clouds follow the current world, and a life event waits while the map is
 * open. The step tests subscribe to JourneyController's static events and keep the last
 * JourneyUpdated arguments, so each assertion reads the state left by the most recent update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J14: the journey through the worlds; gates and keys, the map, the arrival estimate.
/// </summary>
public class JourneyTests
{
	static GameObject Scenery(string name)
	{
		// Transform.Find matches a direct child or a path, so the named object must sit under some
		// transform in the scene. First throws when no transform has it. With several matches, the
		// one found first in FindObjectsOfType's order wins.
		return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.Find(name)).First(t => t != null).gameObject;
	}

	[Fact]
	public void StepsStopAtTheIceWorldGateAndItsKeyOpensIt()
	{
		Game.Fresh();
		Game.Start();
		Tracker.Connect();
		Tracker.History();
		List<Gate> stops = new List<Gate>(), unlocks = new List<Gate>();
		JourneyUpdatedEventArgs journey = null;
		JourneyController.StoppedAtGate += gate => stops.Add(gate);
		JourneyController.GateUnlocked += gate => unlocks.Add(gate);
		JourneyController.JourneyUpdated += (sender, e) => journey = e;

		// 45 floobits, past the 40 of IceWorld.
		Tracker.Walk(45 * Tracker.Floobit - UserModel.CurrentUser.TotalSteps);
		// The journey reports the full 45 floobits walked and world 1, although the step total
		// below is held at the gate.
		Assert.Equal((45f, 1), (journey.CurrentFloobits, journey.CurrentWorld));
		// Progress is measured inside world 1, which spans 60 floobits from 40 to 100: (45 − 40) /
		// 60.
		Assert.Equal(5f / 60, journey.CurrentWorldProgressPercent, 4);
		// The arrival estimate costs 2.4 hours per floobit still to go: 100 − 45 = 55 floobits, so
		// 132 hours.
		Assert.Equal(55 * 2.4, journey.CurrentETAToNextWorld.TotalHours, 3);
		Assert.Equal(Gate.IceWorld, Assert.Single(stops));
		// The walk to 45 floobits is cut off one step past the 40-floobit gate.
		Assert.Equal(40 * Tracker.Floobit + 1, UserModel.CurrentUser.TotalSteps);
		GameObject door = Scenery("Door");
		Assert.True(door.activeSelf);
		// Only the balloon of the current world, index 1, is shown.
		Assert.Equal(new[] { false, true, false, false, false }, Enumerable.Range(0, 5).Select(i => Scenery("ETABalloon" + i).activeSelf));
		Assert.Equal("5 days", Scenery("ETABalloon1").GetComponentInChildren<Text>().text);
		// Clouds1 is the only cloud not idle while the player is in world 1.
		Assert.Equal(new[] { false, true, true, true }, Enumerable.Range(1, 4).Select(i => Scenery("Clouds" + i).GetComponent<Animator>().GetBool("Idle")));
		// Today's total is above the goal: the streak dialog waits as a life event.
		Assert.Contains("Streak001", (HashSet<string>)typeof(LifeEventManager).GetField("pending", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));

		// Without the key, further steps add nothing to the total.
		Tracker.Walk(500);
		Assert.Equal(40 * Tracker.Floobit + 1, UserModel.CurrentUser.TotalSteps);

		JourneyController.EarnKey(QuestKey.IceWorld);
		Tracker.Walk(500);
		Assert.Equal(Gate.IceWorld, Assert.Single(unlocks));
		Assert.True(JourneyController.CurrentJourney.HasUnlocked(World.IceWorld));
		// The door opens over several frames, so the game runs for up to 10 s until the animator's
		// Open flag is set.
		Assert.True(Game.RunUntil(() => door.GetComponent<Animator>().GetBool("Open"), 10f));
		Tracker.Walk(500);
		// Of the two 500-step walks after the key, only one is added to the total.
		Assert.Equal(40 * Tracker.Floobit + 501, UserModel.CurrentUser.TotalSteps);

		JourneyController.EarnKey(QuestKey.FruitForest);
		// FruitForest is earned but belongs to a later gate, and DinoBeach was never earned.
		// Neither use unlocks anything, and each is reported by its own log message.
		JourneyController.UseKey(QuestKey.FruitForest);
		JourneyController.UseKey(QuestKey.DinoBeach);
		Assert.Single(unlocks);
		Assert.True(Game.Logged("Attempted to use the wrong key for the current world! Attempted to use FruitForest on the gate in front of IceWorld."));
		Assert.True(Game.Logged("Tried to use a key that has not yet been earned!"));
	}

	[Fact]
	public void MapOpensWithLifeEventsHeldAndClosesOnTheMonsterButton()
	{
		Game.ReturningPlayer();
		MapController map = UnityEngine.Object.FindObjectOfType<MapController>();
		bool ran = false;
		Game.Tap("MainMapButton");
		LifeEventManager.QueueLifeEvent(() => ran = true, 1f, "test");
		// A life event queued while the map is open does not run within 3 s. It runs within a
		// second of the monster button closing the map.
		Assert.False(Game.RunUntil(() => ran, 3f));
		Assert.True(map.IsVisible());

		Game.Tap("MonsterButton");
		Assert.True(Game.RunUntil(() => ran, 1f));
		Assert.False(map.IsVisible());
	}

	[Fact]
	public void WorldProgressArrivalAndBalloonLabelsAtTheBoundaries()
	{
		Game.Fresh();
		Game.Start();
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.")));
		JourneyUpdatedEventArgs journey = null;
		JourneyController.JourneyUpdated += (sender, e) => journey = e;
		// floobits, world, progress, hours to the next world, label
		(float, int, float, double, string)[] cases = {
			(39.5f, 0, 39.5f / 40, 1.2, "1 hour"),
			(35f, 0, 35f / 40, 12, "12 hours"),
			(34.5f, 0, 34.5f / 40, 13.2, "1 day"),
			(40f, 1, 0f, 144, "6 days"),
			(84.5f, 1, 44.5f / 60, 37.2, "2 days"),
			(100f, 2, 0f, 216, "9 days"),
			(370f, 4, 1f, 0, null),
		};
		// Each row sets the floobit count directly and recomputes, at 2.4 hours per floobit to the
		// next boundary at 40, 100 or 190. For example, 0.5 left gives 1.2 h, 15.5 gives 37.2 h,
		// and 90 gives 216 h. At 370 the last world is full with no next one, so no label is
		// checked.
		foreach ((float floobits, int world, float progress, double hours, string label) in cases)
		{
			UserModel.CurrentUser.CurrentFloobits = floobits;
			JourneyController.UpdateJourney();
			Assert.Equal((world, progress), (journey.CurrentWorld, journey.CurrentWorldProgressPercent));
			Assert.Equal(hours, journey.CurrentETAToNextWorld.TotalHours, 3);
			// Up to 12 hours the label counts hours, but at 13.2 hours it already reads 1 day.
			if (label != null) Assert.Equal(label, Scenery("ETABalloon" + world).GetComponentInChildren<Text>().text);
		}
	}

	[Fact]
	public void KeysAreNeededInOrderAndAlienCityTakesBoth()
	{
		JourneyModel journey = new JourneyModel();
		// A new journey starts in FriendlyPasture, already open, and needs the IceWorld key first.
		Assert.Equal(QuestKey.IceWorld, journey.NextKeyNeeded());
		Assert.True(journey.HasUnlocked(World.FriendlyPasture));
		Assert.False(journey.HasUnlocked(World.IceWorld));

		journey.KeysEarned = new List<QuestKey> { QuestKey.IceWorld, QuestKey.FruitForest, QuestKey.DinoBeach, QuestKey.AlienCity1 };
		Assert.Equal(QuestKey.AlienCity2, journey.NextKeyNeeded());
		// HasKeysFor looks at earned keys: with AlienCity1 alone, AlienCity still lacks
		// AlienCity2, which NextKeyNeeded names.
		Assert.True(journey.HasKeysFor(World.DinoBeach));
		Assert.False(journey.HasKeysFor(World.AlienCity));
		// Earning keys is not unlocking: a world opens only once its keys are used.
		Assert.False(journey.HasUnlocked(World.DinoBeach));

		journey.KeysUsed = new List<QuestKey> { QuestKey.AlienCity1 };
		Assert.False(journey.HasUnlocked(World.AlienCity));
		journey.KeysUsed = new List<QuestKey> { QuestKey.AlienCity1, QuestKey.AlienCity2 };
		// AlienCity needs both of its keys used; one is not enough.
		Assert.True(journey.HasUnlocked(World.AlienCity));
	}
}
