/*
 * Drives the game through its test harness to check the photo button's snapshot, the webcam
 * choice, the worn-item and coin messages to the Android side, the watch callbacks, and the
 * removal of the user's server row, local files, prefs and asset cache. Each test resets with
 * Game.Fresh, starts the game and pumps frames before asserting. The two delete tests share
 * Deleted, which waits for the task with a limit of 5 and reads it as a Task<bool>, or gives null
 * if it never finishes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J27 the monster photo, J28 the watch messages, J29 deleting the user's data.
/// </summary>
public class PhotoWatchDataTests
{
	/// <summary>What the delete resolved to, pumping frames meanwhile; null when it has not.</summary>
	static bool? Deleted(Task delete) => Game.RunUntil(() => delete.IsCompleted, 5) ? ((Task<bool>)delete).Result : null;

	[Fact]
	public void ATapOnThePhotoButtonShowsASnapshotOfTheFramedAreaInThePreview()
	{
		Game.Fresh();
		Game.Start();
		// Frames run first so that start-up has set the canvas camera, and the preview can be
		// checked as still empty before any tap.
		Engine.RunFrames(2);
		RawImage preview = GameObject.Find("Preview").GetComponent<RawImage>();
		Assert.Same(Camera.main, GameObject.Find("MonstieCanvas").GetComponent<Canvas>().worldCamera);
		Assert.Null(preview.texture);

		// The finger comes down on the button.
		Input.SimulateMouseButtonDown(0);
		// The button is already held down when the tap lands, and the snapshot is expected in the
		// preview one frame later rather than at once.
		Game.Tap("MonstieButton");
		Engine.RunFrames(1);
		Texture2D shot = Assert.IsType<Texture2D>(preview.texture);
		Assert.Same(Camera.main.GetComponent<CameraTestClean>().Snapshot, shot);
		// The corners frame the avatar (5 units wide at 100 pixels a unit) at the screen's centre.
		Assert.Equal((500, 500), (shot.width, shot.height));
		Rect read = shot.LastReadRect;
		// The read area is a 500-pixel square centred on the screen. On a 1920 by 1080 screen, for
		// example, it starts at x = 960 − 250 = 710 and y = 540 − 250 = 290.
		Assert.Equal((Screen.width / 2f - 250, Screen.height / 2f - 250, 500f, 500f), (read.x, read.y, read.width, read.height));
	}

	[Theory]
	[InlineData("back,front", "front")]
	[InlineData("back", "back")]
	[InlineData("", null)]
	public void WebCamTestPlaysTheFrontCameraElseTheRearOne(string devices, string played)
	{
		Game.Fresh();
		// RemoveEmptyEntries turns "" into no devices at all. A device counts as front-facing only
		// when its name is "front".
		WebCamTexture.devices = devices.Split(',', System.StringSplitOptions.RemoveEmptyEntries).Select(d => new WebCamDevice(d, d == "front")).ToArray();
		Game.Start();
		Engine.RunFrames(1);
		RawImage image = GameObject.Find("RenderTest").GetComponent<RawImage>();
		WebCamTexture texture = image.texture as WebCamTexture;
		// The ?. gives null when the image holds no webcam texture, which is what the empty-device
		// case expects.
		Assert.Equal(played, texture?.deviceName);
		if (played == null) Assert.True(Game.Logged("No camera found!"));
		else Assert.True(texture.isPlaying && image.material.mainTexture == texture);
	}

	[Fact]
	public void WornItemsSyncToTheWatchOnTheMainThread()
	{
		Game.Fresh();
		// Three wearable assets exist on the server, but only two are worn, so the sync must leave
		// the cape out.
		foreach (string item in new[] { "hat", "scarf", "cape" })
			ParseServer.PutRow("MonsterAssets", new Dictionary<string, object> { { "objectId", item + "Id" }, { "modelName", item }, { "wearable", true } });
		Game.Start();
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.")));
		// The player has put on the hat and the scarf; the next start fetches the closet.
		UserModel.CurrentUser.Monster.WearAsset(ParseObject.CreateWithoutData<ParseMonsterAsset>("hatId"));
		UserModel.CurrentUser.Monster.WearAsset(ParseObject.CreateWithoutData<ParseMonsterAsset>("scarfId"));
		Game.Restart();
		// The scene's closet (made on first use when the scene has none) fetches the items.
		Assert.NotNull(SA_Singleton<Closet>.instance);
		// The first argument must be exactly "hat,scarf": the two worn items, joined by a comma in
		// the order they were worn.
		Assert.True(Game.RunUntil(() => AndroidJavaObject.Calls.Any(c => c.method == "SyncItems" && "hat,scarf".Equals(c.args[0]))));
		AndroidCall sync = AndroidJavaObject.Calls.First(c => c.method == "SyncItems");
		Assert.Equal("com.unity3d.player.UnityPlayer.currentActivity", sync.className);
		Assert.Equal(Engine.MainThreadId, sync.threadId);

		// AwardCoins is called from a thread-pool task, but the check below expects the Android
		// call to run on the main thread.
		Task.Run(() => WearMessageHelper.AwardCoins(25));
		Assert.True(Game.RunUntil(() => AndroidJavaObject.Calls.Any(c => c.method == "SendMessageFromUnity")));
		// Single also checks that the award produced exactly one message.
		AndroidCall award = AndroidJavaObject.Calls.Single(c => c.method == "SendMessageFromUnity");
		Assert.Equal(new object[] { "/coin_reward", "25" }, award.args);
		Assert.Equal(Engine.MainThreadId, award.threadId);
	}

	[Fact]
	public void WatchCallbacksRaiseTheirHooks()
	{
		Game.Fresh();
		Game.Start();
		Engine.RunFrames(1);
		List<string> messages = new List<string>();
		int apples = 0, coins = 0, eats = 0;
		JavaMessageHandlerScript.OnMonsterMessage += messages.Add;
		JavaMessageHandlerScript.OnAppleCountUpdate += n => apples = n;
		JavaMessageHandlerScript.OnUpdateCoins += n => coins = n;
		GlobalDispatcher.ui.mainScreenButtons.leftButton.onButtonClicked += () => eats++;

		// What the watch's native side sends with UnitySendMessage.
		GameObject receiver = GameObject.Find("JavaMessageHandlerScript");
		receiver.SendMessage("MonsterMessageHandler", "hello");
		receiver.SendMessage("UpdateAppleCount", "7");
		receiver.SendMessage("UpdateCoinCount", "120");
		receiver.SendMessage("EatAppleHandler", "");
		receiver.SendMessage("WatchStartedHandler", "");
		// The apple and coin updates also raise the monster-message hook with labelled text, while
		// "hello" passes through unchanged.
		Assert.Equal(new[] { "hello", "Apples: 7", "Coins: 120" }, messages);
		// The eat message counts as one click of the main screen's left button.
		Assert.Equal((7, 120, 1), (apples, coins, eats));
		Assert.True(Game.Logged("Watch starting up"));
	}

	[Fact]
	public void DeleteParseUserDeletesTheSignedInUserAndFailsWhenItIsGone()
	{
		Game.Fresh();
		Game.Start();
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.")));
		Assert.True(Deleted(UserDataUtils.DeleteParseUser()));
		Assert.Empty(ParseServer.Rows("_User"));

		// The second delete finds no user row to remove, so it resolves to false and logs the
		// lookup failure.
		Assert.False(Deleted(UserDataUtils.DeleteParseUser()));
		Assert.True(Game.Logged("Failed to find Parse user with object id"));
	}

	[Fact]
	public void DeleteParseUserIsFalseWithoutASignedInUser()
	{
		Game.Fresh();
		// With the network reported offline, no sign-in happens, so no Parse object id exists to
		// delete.
		Game.StatusOnline(false);
		Game.Start();
		Engine.RunSeconds(1);
		Assert.False(Deleted(UserDataUtils.DeleteParseUser()));
		Assert.True(Game.Logged("Could not find Parse ObjectId"));
	}

	[Fact]
	public void ClearingTheDataDeletesTopLevelFilesThePrefsAndTheCache()
	{
		Game.Fresh();
		Game.Start();
		Assert.True(Game.RunUntil(() => Game.Logged("Logged in.")));
		Directory.CreateDirectory(Path.Combine(Game.DataPath, "Cache"));
		File.WriteAllText(Path.Combine(Game.DataPath, "Cache", "bundle_1"), "bundle");
		PlayerPrefs.SetInt("seen", 1);
		// Sign-in has written at least one top-level file by now, so the deletion has something to
		// remove.
		Assert.NotEmpty(Directory.GetFiles(Game.DataPath));

		UserDataUtils.DeleteGameSaveFiles();
		Assert.Empty(Directory.GetFiles(Game.DataPath));
		// DeleteGameSaveFiles removes only files directly in the data folder, so the Cache
		// subfolder and its bundle survive until ClearAssetCache runs.
		Assert.True(File.Exists(Path.Combine(Game.DataPath, "Cache", "bundle_1")));

		UserDataUtils.ClearPlayerPrefs();
		Assert.False(PlayerPrefs.HasKey("seen"));
		UserDataUtils.ClearAssetCache();
		Assert.False(Directory.Exists(Path.Combine(Game.DataPath, "Cache")));
	}
}
