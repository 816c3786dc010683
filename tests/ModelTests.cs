using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J4, J5: the player's models on the device and on Parse; the Parse object cache.
/// </summary>
public class ModelTests
{
	static IDictionary<string, object> Row(string className, string objectId)
	{
		return ParseServer.Rows(className).FirstOrDefault(r => objectId.Equals(r["objectId"]));
	}

	static UserModel User
	{
		get { return UserModel.CurrentUser; }
	}

	/// <summary>A started game, logged in, with the monster and user saved on Parse.</summary>
	static void StartAndSync()
	{
		Game.Fresh();
		Game.Start();
		Assert.True(Game.RunUntil(() => LoginController.LoggedInToParse && User.Monster.ParseObjectId != null && User.ParseObjectId != null
			&& Row("_User", User.ParseObjectId).ContainsKey("currentMonster")));
	}

	[Fact]
	public void ModelsSaveToDiskAndParseAndComeBack()
	{
		StartAndSync();
		lock (Game.Logs) Assert.Single(Game.Logs, l => l.StartsWith("Importing data from Parse user"));
		// The tutorial's end sets checkpoint 4 (TutorialMap:247), so the next start keeps the sign-in.
		User.TutorialCheckpoint = 4;
		User.Monster.Name = "Bob";
		User.TotalSteps = 12;
		// Past the IceWorld gate: its key used.
		User.Monster.Journey.KeysUsed = new List<QuestKey> { QuestKey.IceWorld };
		User.Monster.Journey.CurrentWorld = 1;
		// Each change rewrote its model's file at once (BaseModel hands events raised off thread 1,
		// as the test's thread is, to the next frame).
		Engine.Frame();
		Assert.Equal("Bob", ObjectSerializer.Load<MonsterModel>(MonsterModel.DefaultSerializationFileName).Name);
		Assert.Equal(12, ObjectSerializer.Load<UserModel>(UserModel.DefaultSerializationFileName).TotalSteps);
		Assert.Equal(1, ObjectSerializer.Load<JourneyModel>(JourneyModel.DefaultSerializationFileName).CurrentWorld);

		// The journey gets its Parse row with its first change.
		string monster = User.Monster.ParseObjectId, user = User.ParseObjectId;
		Assert.True(Game.RunUntil(() => "Bob".Equals(Row("Monsters", monster)["name"]) && 12L.Equals(Row("_User", user)["totalSteps"])
			&& User.Monster.Journey.ParseObjectId != null && 1L.Equals(Row("Journey", User.Monster.Journey.ParseObjectId)["currentWorld"]), 11));
		// The next tick, with nothing changed, sends nothing.
		object updated = Row("Monsters", monster)["updatedAt"];
		Game.RunUntil(() => false, 11);
		Assert.Equal(updated, Row("Monsters", monster)["updatedAt"]);

		Game.Restart();
		Assert.True(Game.RunUntil(() => User != null && User.Monster != null && User.Monster.Journey != null, 1));
		Assert.Equal(12, User.TotalSteps);
		Assert.Equal("Bob", User.Monster.Name);
		Assert.Equal(1, User.Monster.Journey.CurrentWorld);

		// Without its file, the monster comes back from Parse after login.
		Engine.Quit();
		File.Delete(ObjectSerializer.SerializationFileNamePrefix + MonsterModel.DefaultSerializationFileName);
		Game.Restart();
		Assert.True(Game.RunUntil(() => User != null && User.Monster != null, 1));
		Assert.Equal("Alf", User.Monster.Name);
		Assert.True(Game.RunUntil(() => User.Monster.Name == "Bob"));
		Assert.Equal(monster, User.Monster.ParseObjectId);
		Assert.Single(ParseServer.Rows("Monsters"));
	}

	[Fact]
	public void SavesWaitForTheConnection()
	{
		StartAndSync();
		string monster = User.Monster.ParseObjectId;
		Game.StatusOnline(false);
		Assert.True(Game.RunUntil(() => !NetworkMonitor.ConnectionAvailable));
		User.Monster.Name = "Offline";
		Assert.True(Game.RunUntil(() => Game.Logged("Cannot save MonsterModel to Parse, system not ready. Queueing."), 11));
		Assert.Equal("Alf", Row("Monsters", monster)["name"]);

		Game.StatusOnline(true);
		Assert.True(Game.RunUntil(() => "Offline".Equals(Row("Monsters", monster)["name"])));
	}

	[Fact]
	public void AnUnreadableFileIsDeletedAndReported()
	{
		Game.Fresh();
		File.WriteAllText(ObjectSerializer.SerializationFileNamePrefix + JourneyModel.DefaultSerializationFileName, "not a journey");
		Game.Start();
		Assert.True(Game.RunUntil(() => User != null && User.Monster != null && User.Monster.Journey != null, 1));
		Assert.True(Game.Logged("Deleting unreadable serialization file."));
		Assert.Contains(Mixpanel.SentEvents, e => e.Key == "error"
			&& "Invalid deserialization file.".Equals(e.Value["error-type"]) && "Load".Equals(e.Value["method"]));
		Assert.Equal(0, User.Monster.Journey.CurrentWorld);
	}

	[Fact]
	public void CachedCustomizerItemsOutliveARestartWithTheirFiles()
	{
		Game.Fresh();
		// The hat points at the scarf it goes with.
		string scarf = ParseServer.PutRow("MonsterAssets", new Dictionary<string, object> { { "modelName", "Scarf" } });
		ParseServer.PutRow("MonsterAssets", new Dictionary<string, object> { { "modelName", "Hat" }, { "goesWith", ParseObject.CreateWithoutData("MonsterAssets", scarf) },
			{ "assetBundle", new Dictionary<string, object> { { "__type", "File" }, { "name", "hat" }, { "url", "http://127.0.0.1:1/hat" } } } });
		Game.Start();
		Assert.True(Game.RunUntil(() => Closet.CustomizerItemsDownloaded));
		string hat = Closet.CustomizerItems[1].ObjectId;
		ParseSerializeObject.AddUniqueObject(Closet.CustomizerItems[1]);

		// Saved on ParseExtraInitialization's OnDestroy, loaded at the next start's Awake.
		Game.Restart();
		ParseMonsterAsset back = Assert.IsType<ParseMonsterAsset>(ParseSerializeObject.GetParseObject(hat));
		Assert.Equal("Hat", back.modelName);
		Assert.Equal(("hat", "http://127.0.0.1:1/hat"), (back.SerializedAssetBundle.Name, back.SerializedAssetBundle.Url));
		Assert.NotNull(back.SerializedCreatedAt);
		Assert.Contains("\"goesWith\":{\"ClassName\":\"MonsterAssets\",\"ObjectId\":\"" + scarf + "\"", File.ReadAllText(ParseSerializeObject.StoragePathAndFilename));
	}

	[Fact]
	public void JourneyKeysAreASetOfKnownNames()
	{
		Game.Fresh();
		JourneyModel journey = new JourneyModel();
		journey.KeysEarned = new List<QuestKey> { QuestKey.IceWorld, QuestKey.AlienCity1 };
		Assert.Equal(new[] { QuestKey.IceWorld, QuestKey.AlienCity1 }, journey.KeysEarned.OrderBy(k => k));
		Assert.True(journey.HasKeysFor(World.IceWorld));
		Assert.False(journey.HasKeysFor(World.AlienCity));
		Assert.False(journey.HasUnlocked(World.IceWorld));
		Assert.Equal(QuestKey.FruitForest, journey.NextKeyNeeded());

		// Names from Parse match without case; an unknown one is skipped and reported.
		ParseJourneyObject parse = ParseObject.Create<ParseJourneyObject>();
		parse["active"] = true;
		parse["currentWorld"] = 1;
		parse["enteredCurrentWorld"] = DateTime.UtcNow;
		parse["keysEarned"] = "FruitForest,Moon,IceWorld";
		parse["keysUsed"] = "iceworld";
		journey.CopyFromParseObject(parse);
		Assert.Equal(new[] { QuestKey.IceWorld, QuestKey.FruitForest }, journey.KeysEarned.OrderBy(k => k));
		Assert.True(journey.HasUnlocked(World.IceWorld));
		Assert.Contains(Mixpanel.SentEvents, e => "JourneyModel: Invalid KeysEarned".Equals(e.Value["error-type"]));
	}
}
