/*
 * Exercises the monster's avatar and behaviour: the order and timing of queued states, rewards
 * during sleep or drink, the jump rope, pokes, evolution and worn items. States are queued with
 * AddState on the shared state machine. The tests then watch which animator clip plays, or wait
 * for the dispatcher events and PlayerPrefs flags a state sets. BundleServer is a local HTTP
 * server that serves bundle JSON by path and counts requests, so the download queue's order,
 * concurrency and retries can be measured. The worn-item test follows one item from its Parse row
 * through download, wearing, evolution, saving and a restart.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Parse;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J17, J18: the monster's behaviour states, its avatar and evolution, customizer items and bundles.
/// </summary>
public class MonsterTests
{
	static MonsterAvatarController Avatar => Object.FindObjectOfType<MonsterAvatarController>();
	static Animator Anim => MonsterAvatarController.InstantiatedAvatar.GetComponent<Animator>();
	/// <summary>
	/// True while layer 0 of the avatar's animator is in the state of that name.
	/// </summary>
	static bool Playing(string clip) => Anim.GetCurrentAnimatorStateInfo(0).IsName(clip);

	/// <summary>Started game with its avatar spawned and its state machine running.</summary>
	static void StartWithMonster()
	{
		Game.Fresh();
		Game.Start();
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.") && MonsterStateController.monsterStateMachine != null));
	}

	/// <summary>Serves bundles (prefab JSON) by path; other paths fail. Counts requests and overlaps.</summary>
	class BundleServer : Stubs.LocalServer
	{
		public Dictionary<string, string> Files = new Dictionary<string, string>();
		public List<string> Asked = new List<string>();
		/// <summary>
		/// Counts the requests being handled at this moment; MostAtOnce keeps its highest value.
		/// </summary>
		int active;
		public int MostAtOnce;

		public string Url(string path) => "http://" + HostAndPort + path;

		protected override (int status, string body) Handle(string method, string path, string query, string body, WebHeaderCollection headers)
		{
			// One lock guards the list and both counters, since requests may be handled on several
			// threads.
			lock (Asked) { Asked.Add(path); MostAtOnce = System.Math.Max(MostAtOnce, ++active); }
			// Each request is held open 20 ms, so two downloads started together would overlap and
			// raise MostAtOnce above 1.
			Thread.Sleep(20);
			lock (Asked) active--;
			// Unknown paths answer 404, which the downloader sees as a failed download.
			return Files.TryGetValue(path, out string file) ? (200, file) : (404, "Not found");
		}
	}

	[Fact]
	public void QueuedStatesRunToTheirClipsEndOneAfterAnotherByPriority()
	{
		StartWithMonster();
		MonsterStateController.monsterStateMachine.AddState(new RewardState(0));
		MonsterStateController.monsterStateMachine.AddState(new PokeEyeState(0));
		// Hatch has priority 5 and runs first although it was added last. The two priority-0
		// states follow in the order they were added.
		MonsterStateController.monsterStateMachine.AddState(new MonsterHatchState(5));
		string[] clips = { "Hatch", "alf_happy_dance_reward_anim", "EyePoke" };
		var seen = new List<(string clip, float at)>();
		Game.RunUntil(() =>
		{
			string clip = clips.FirstOrDefault(Playing);
			// A clip is recorded only when it differs from the last one recorded, so each entry
			// marks when a new state's clip began.
			if (clip != null && (seen.Count == 0 || seen[^1].clip != clip)) seen.Add((clip, Time.time));
			return seen.Count == 3;
		}, 10f);
		Assert.Equal(clips, seen.Select(s => s.clip));
		// Each clip (1 s here) ran past 0.9 of its length before the next state began.
		Assert.InRange(seen[1].at - seen[0].at, 0.9f, 1.1f);
		Assert.InRange(seen[2].at - seen[1].at, 0.9f, 1.1f);
	}

	[Theory]
	[InlineData("sleep", "alf_resting_action_anim")]
	[InlineData("drink", "alf_drink_action_anim")]
	public void ARewardDuringSleepOrDrinkQueuesTheRewardDance(string state, string clip)
	{
		StartWithMonster();
		MonsterStateController.monsterStateMachine.AddState(state == "sleep" ? new SleepState(0) : new DrinkWaterState(0));
		MonsterStateController.monsterStateMachine.AddState(new PokeEyeState(0));
		Assert.True(Game.RunUntil(() => Playing(clip), 1f));
		// A reward bubble worth 5 arrives while the sleep or drink clip plays.
		GlobalDispatcher.ui.bubbleSystem.doMonsterReward("Reward!", 5, 0);
		Assert.True(Game.RunUntil(() => Playing("alf_happy_dance_reward_anim"), 1f));
		// Once the dance has played, the sleep or drink ends and the next queued state runs.
		Assert.True(Game.RunUntil(() => Playing("EyePoke"), 3f));
	}

	[Fact]
	public void AJumpRopeEnteredAgainWaitsForThreeNewJumps()
	{
		StartWithMonster();
		JumpRopeState rope = new JumpRopeState(0);
		int ended = 0;
		// The customizer's show event marks the end of a jump rope.
		GlobalDispatcher.ui.customizer.show += () => ended++;
		for (int round = 1; round <= 2; round++)
		{
			// In round 2 the same state object is entered again.
			MonsterStateController.monsterStateMachine.AddState(rope);
			Game.Touch(0.2f, new Vector2(500, 500), new Vector2(500, 900));
			Game.RunUntil(() => false, 1f);
			// One jump is not enough, so the count of ended ropes has not moved.
			Assert.Equal(round - 1, ended);
			Game.Touch(0.2f, new Vector2(500, 500), new Vector2(500, 900));
			Game.Touch(0.2f, new Vector2(500, 500), new Vector2(500, 900));
			// Two more jumps make three and end the rope. In round 2, the jumps from round 1 do
			// not count.
			Assert.True(Game.RunUntil(() => ended == round, 2f));
		}
	}

	[Theory]
	[InlineData(EvolutionController.MonsterModel.AMOEBA, false)]
	[InlineData(EvolutionController.MonsterModel.MINI, true)]
	public void APokeGigglesExceptForAnAmoeba(EvolutionController.MonsterModel model, bool giggles)
	{
		StartWithMonster();
		UserModel.CurrentUser.Monster.Model = model;
		MonsterStateController.monsterStateMachine.AddState(new PokeState(0));
		Assert.True(Game.RunUntil(() => Playing("alf_giggle_poke_anim"), 1f));
		// Both models play the giggle clip, but only MINI's last sound is a giggle. The == true
		// turns a null LastPlayed into false.
		Assert.Equal(giggles, SoundManager.Get().LastPlayed?.StartsWith("AlfGiggle") == true);
	}

	[Fact]
	public void TheAvatarIsTheMonsterSpeciesFromTheCloset()
	{
		StartWithMonster();
		Assert.StartsWith("amoeba", MonsterAvatarController.InstantiatedAvatar.name);
		// The mood controller drives the spawned avatar's animator, starting at mood 1.
		Assert.Same(Anim, Avatar.moodController.animator);
		Assert.Equal(1f, Anim.GetFloat("Mood"));

		UserModel.CurrentUser.Monster.Model = EvolutionController.MonsterModel.MINI;
		// The model is read at start, so the restart spawns the mini avatar.
		Game.Restart();
		Assert.True(Game.RunUntil(() => MonsterStateController.monsterStateMachine != null));
		Assert.StartsWith("mini", MonsterAvatarController.InstantiatedAvatar.name);
		Assert.Same(Anim, Avatar.moodController.animator);
	}

	[Fact]
	public void EvolutionTakesTheInterfaceAwaySwapsTheAvatarAndShowsTheMoodTutorial()
	{
		StartWithMonster();
		int uiOff = 0, uiOn = 0;
		GlobalDispatcher.ui.global.disableUi += () => uiOff++;
		GlobalDispatcher.ui.global.enableUi += () => uiOn++;
		Avatar.StartCoroutine(Avatar.TransformAvatar(EvolutionController.MonsterModel.MINI));
		MonsterStateController.monsterStateMachine.AddState(new EvolutionStartState(1));
		// The avatar swap runs as a coroutine while the start and end states play, and the end
		// state is handed the evolution screen.
		MonsterStateController.monsterStateMachine.AddState(new EvolutionEndState(0, Avatar.Screen));
		Assert.True(Game.RunUntil(() => Avatar.Screen.activeSelf, 2f));
		// The interface was disabled once and not yet enabled.
		Assert.Equal((1, 0), (uiOff, uiOn));

		// The speech bubble shows the "evolution complete" message for its time; then the interface is back.
		Assert.True(Game.RunUntil(() => Object.FindObjectsOfType<GenericSpeechBubbleScript>().Any(b => b.DisplayText.text == "I evolved!"), 2f));
		// The interface comes back once the bubble's time is over, and it was disabled only once.
		Assert.True(Game.RunUntil(() => uiOn == 1, 3f));
		Assert.Equal(1, uiOff);
		Assert.False(Avatar.Screen.activeSelf);

		Assert.True(Game.RunUntil(() => MonsterAvatarController.InstantiatedAvatar.name.StartsWith("mini"), 8f));
		Assert.Same(Anim, Avatar.moodController.animator);
		// Both mood tutorial flags are stored after the evolution.
		Assert.True(Game.RunUntil(() => PlayerPrefs.GetInt("moodtutorial00") == 1 && PlayerPrefs.GetInt("moodtutorial01") == 1, 10f));
	}

	[Fact]
	public void AWornItemShowsOnTheAvatarAndIsStoredOnTheMonster()
	{
		Game.Fresh();
		using var server = new BundleServer();
		// The bundle is a prefab with one MeshRenderer, and the row below says it replaces the
		// ears mesh.
		server.Files["/hat"] = "{\"name\": \"hat\", \"components\": [{\"type\": \"UnityEngine.MeshRenderer\"}]}";
		string hatId = ParseServer.PutRow("MonsterAssets", new Dictionary<string, object> { { "modelName", "hat" }, { "replacesMesh", "ears" }, { "wearable", true },
			{ "assetBundle", new Dictionary<string, object> { { "__type", "File" }, { "name", "hat" }, { "url", server.Url("/hat") } } }, { "version", 1 } });
		Game.Start();
		// The closet fetches the item and downloads its bundle.
		Assert.True(Game.RunUntil(() => ParseServer.Rows("Monsters").Count == 1 && GlobalDispatcher.parse.monsterInventory.Count == 1));
		MonsterInventoryItem hat = GlobalDispatcher.parse.monsterInventory[0];
		Assert.True(Game.RunUntil(() => hat.instantiatedAsset != null, 5f));
		// The downloaded asset exists but stays hidden until it is worn.
		Assert.False(hat.instantiatedAsset.activeSelf);

		// The customizer: the player picks the hat, then closes the customizer.
		hat.isCurrentlyUsed = true;
		UserModel.CurrentUser.Monster.WearAsset(hat.itemModel);
		GlobalDispatcher.monster.to.doRefreshParts();
		Assert.True(hat.instantiatedAsset.activeSelf);
		Assert.Same(MonsterAvatarController.InstantiatedAvatar.transform, hat.instantiatedAsset.transform.parent);
		// While worn, the hat hangs under the avatar and the avatar's own ears are hidden.
		Assert.False(MonsterAvatarController.InstantiatedAvatar.transform.Find("alf_mesh/ears").gameObject.activeSelf);
		// Evolved, the new body wears the hat in place of its own ears.
		Avatar.StartCoroutine(Avatar.TransformAvatar(EvolutionController.MonsterModel.MINI));
		Assert.True(Game.RunUntil(() => MonsterAvatarController.InstantiatedAvatar.name.StartsWith("mini") && hat.instantiatedAsset != null, 8f));
		// After evolving to mini, the hat is still worn and the new body's ears are hidden as
		// well.
		Assert.False(MonsterAvatarController.InstantiatedAvatar.transform.Find("alf_mesh/ears").gameObject.activeSelf);
		// Closing the customizer saves the worn items, so within 3 s the Monsters row lists the
		// hat's id in equippedAssets.
		GlobalDispatcher.ui.customizer.onHidden("");
		Assert.True(Game.RunUntil(() => ParseServer.Rows("Monsters")[0].TryGetValue("equippedAssets", out object worn)
			&& ((IList<object>)worn).Cast<IDictionary<string, object>>().Any(p => (string)p["objectId"] == hatId), 3f));

		// Saved on the device: a new start wears it again.
		Game.Restart();
		Assert.True(Game.RunUntil(() => GlobalDispatcher.parse.monsterInventory.Count == 1));
		// The worn state comes back from the device after the restart.
		Assert.True(GlobalDispatcher.parse.monsterInventory[0].isCurrentlyUsed);

		// Taken off, the watch is told that nothing is worn.
		hat = GlobalDispatcher.parse.monsterInventory[0];
		Assert.True(Game.RunUntil(() => hat.instantiatedAsset != null, 5f));
		hat.isCurrentlyUsed = false;
		GlobalDispatcher.monster.to.doRefreshParts();
		// Nothing worn reaches the watch as an empty string, the first argument of a SyncItems
		// call.
		Assert.True(Game.RunUntil(() => "".Equals(AndroidJavaObject.Calls.LastOrDefault(c => c.method == "SyncItems")?.args[0]), 1f));
	}

	[Fact]
	public void BundlesDownloadOneAtATimeAndAFailedOneIsRetriedUpToItsLimit()
	{
		StartWithMonster();
		using var server = new BundleServer();
		server.Files["/scarf"] = "{\"name\": \"scarf\"}";
		ParseAssetBundleExtractor extractor = new ParseAssetBundleExtractor();
		extractor.AddToDownloadQueue(server.Url("/missing"), "missing", 1, 0);
		// The missing bundle is queued before the scarf.
		extractor.AddToDownloadQueue(server.Url("/scarf"), "scarf", 1, 0);
		// Eleven requests: ten for the missing bundle and one for the scarf.
		Assert.True(Game.RunUntil(() => server.Asked.Count == 11 && Closet.ItemNameToGameObjectMap.ContainsKey("scarf")));
		// Five more seconds pass, so any further tries of the missing bundle would be counted.
		Game.RunUntil(() => false, 5f);
		Assert.False(Closet.ItemNameToGameObjectMap.ContainsKey("missing"));
		Assert.Equal(10, server.Asked.Count(p => p == "/missing"));
		// No two requests were ever open at once.
		Assert.Equal(1, server.MostAtOnce);
	}

	[Fact]
	public void ATapOnTheMonstersBodyOrEyePokesIt()
	{
		Game.ReturningPlayer();
		List<InteractionController.Interaction> raised = new List<InteractionController.Interaction>();
		InteractionController.GenericInteractionEvent += raised.Add;
		foreach (string hitbox in new[] { "alf_mesh/body", "alf_mesh/eye" })
		{
			// Each touch lands on the screen point of a hitbox's world position.
			Game.Touch(0.1f, Camera.main.WorldToScreenPoint(MonsterAvatarController.InstantiatedAvatar.transform.Find(hitbox).position));
		}
		// The body raises BellyPoke and the eye raises EyePoke, in touch order.
		Assert.Equal(new[] { InteractionController.Interaction.BellyPoke, InteractionController.Interaction.EyePoke }, raised);
		Assert.True(Anim.GetBool("Poke") && Anim.GetBool("PokeEye"));
	}
}
