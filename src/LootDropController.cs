/*
 * Grants apple rewards for recent walking. Each StepCalculator update runs CalculateLootDrop,
 * which, at most once an hour, picks a random apple count from step thresholds. While the map
 * panel is visible the drop is held in CachedLootDrop, and Update releases it once the map hides;
 * otherwise it is queued as a life event. DoLootDrop shows a dialog, spawns apple pickups and
 * saves the drop count and time to PlayerPrefs, which Initialize reads back. Afterwards a property
 * watcher prompts the apple game once the dropped apples are collected, for the first four drops.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class LootDropController : SA_Singleton<LootDropController>
{
	#region member vars

	const string LAST_LOOT_DROP = "LastLootDrop";
	const string NUM_LOOT_DROPS = "NumLootDrops";
	/// <summary>
	/// Closing the dialog with this ID re-enables loot drops after a ten-second wait.
	/// </summary>
	const string LOOT_DROP_ENABLE_TRIGGER = "calltoaction00";

	int NumLootDrops;
	/// <summary>
	/// The apple count at drop time plus the apples dropped; AppleAddedHandler fires when the
	/// player reaches it.
	/// </summary>
	int AppleCallbackThreshold;
	/// <summary>
	/// Apples held back while the map is visible, with zero meaning none pending; a new drop while
	/// one is held replaces the held value.
	/// </summary>
	int CachedLootDrop;
	/// <summary>
	/// Defaults to DateTime.MinValue, so with nothing saved the one-hour gate in CalculateLootDrop
	/// lets the first drop through.
	/// </summary>
	DateTime LastLootDrop;
	GameObject MapObject;

	#endregion

	public void Initialize()
	{	
		StepCalculator.StepUpdateEventHandler += CalculateLootDrop;
		if (PlayerPrefs.HasKey(LAST_LOOT_DROP))
		{
			try {
				// Saved as DateTime.ToBinary text by DoLootDrop; an unreadable string is logged
				// and leaves the default.
				long lastLootDropBin = Convert.ToInt64(PlayerPrefs.GetString(LAST_LOOT_DROP));
				LastLootDrop = DateTime.FromBinary(lastLootDropBin);
			} catch(FormatException e) {
				Console.WriteLine(e.Message);
			}			
		}
		if (PlayerPrefs.HasKey(NUM_LOOT_DROPS))
		{
			NumLootDrops = PlayerPrefs.GetInt(NUM_LOOT_DROPS);
		}
		DialogController.GenericDialogHidden += HandleCallToActionDone;
	}

	public void DisableLootDrops()
	{
		StepCalculator.StepUpdateEventHandler -= CalculateLootDrop;
	}

	public void EnableLootDrops()
	{
		// Initialize may have subscribed already: once is enough.
		StepCalculator.StepUpdateEventHandler -= CalculateLootDrop;
		StepCalculator.StepUpdateEventHandler += CalculateLootDrop;
	}

	void HandleCallToActionDone(string dialogID)
	{
		if (dialogID == LOOT_DROP_ENABLE_TRIGGER)
		{
			StartCoroutine(WaitThenEnableLootDrops());
		}
	}

	IEnumerator WaitThenEnableLootDrops()
	{
		yield return new WaitForSeconds(10);
		EnableLootDrops();
	}

	/// <summary>
	/// Runs on each UserModel property change. Once AppleCount reaches the threshold while fewer
	/// than five drops have happened, it unsubscribes itself and shows the apple game dialog, so it
	/// prompts at most once per drop.
	/// </summary>
	void AppleAddedHandler(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "AppleCount" &&
		    UserModel.CurrentUser.AppleCount >= AppleCallbackThreshold &&
		    NumLootDrops < 5)
		{
			UserModel.CurrentUser.PropertyChanged -= AppleAddedHandler;
			DialogController.instance.ShowDialogForID("applegame00", string.Empty);
		}
	}

	/// <summary>
	/// MapObject stays null until CalculateLootDrop first looks it up, so nothing is released
	/// before then.
	/// </summary>
	void Update()
	{
		if (MapObject == null) return;

		bool isVisible = MapObject.GetComponent<MapController>().IsVisible();

		if (CachedLootDrop > 0 && !isVisible)
		{
			RequestLootDrop(CachedLootDrop);
			CachedLootDrop = 0;
		}
	}

	public void CalculateLootDrop(object sender, StepCalculator.StepCalculatorEventArgs e)
	{
		// Bail if Last Loot Drop < 1hr ago
		if ((DateTime.Now - LastLootDrop).TotalHours < 1) return;
		if (MapObject == null) MapObject = GameObject.Find("PodSummaryAndMapPanel");
		int applesToAdd = 0;

		// If avg step count calculated
		if (e.AvgStepsLastNumberOfMinutes > 100f)
		{
			if (e.OutputPercentage > 10)
				applesToAdd = Random.Range(8, 12);
			else if (e.OutputPercentage > 5)
				applesToAdd = Random.Range(6, 10);
			else if (e.OutputPercentage > 3)
				applesToAdd = Random.Range(3, 8);
			else if (e.OutputPercentage > 1.5f)
				applesToAdd = Random.Range(2, 3);
		}
		else if (e.StepsLastNumberOfMinutes > 1000f)
		{
			applesToAdd = Random.Range(8, 12);
		}
		else if (e.StepsLastNumberOfMinutes > 500f)
		{
			applesToAdd = Random.Range(6, 10);
		}
		else if (e.StepsLastNumberOfMinutes > 300f)
		{
			applesToAdd = Random.Range(3, 8);
		}
		else if(e.StepsLastNumberOfMinutes > 150f)
		{
			applesToAdd = Random.Range(2, 3);
		}

		if (applesToAdd <= 0)
		{
			return;
		}

		string stepMessage = string.Format("Step Update: AvgStepsLastNumberOfMinutes: {0}\nOutputPercentage: {1}\nStepsLastNumberOfMinutes: {2}\nLastNumMinutes: {3}\nLastLootDrop: {4}"
		                                   ,e.AvgStepsLastNumberOfMinutes
		                                   ,e.OutputPercentage
		                                   ,e.StepsLastNumberOfMinutes
		                                   ,e.NumberOfMinutes
		                                   ,LastLootDrop);
		Debug.Log(stepMessage);

		bool isVisible = MapObject.GetComponent<MapController>().IsVisible();
		
		if (isVisible)
		{
			Debug.Log("Caching loot drop");
			CachedLootDrop = applesToAdd;
		}
		else
		{
			RequestLootDrop(applesToAdd);
		}
	}

	public void RequestLootDropLikeRightNow(int applesToAdd)
	{
		DoLootDrop(applesToAdd);
	}

	/// <summary>
	/// Queues the drop as a life event named LootDrop; RequestLootDropLikeRightNow skips the queue.
	/// </summary>
	public void RequestLootDrop(int applesToAdd)
	{
		LifeEventManager.QueueLifeEvent(() => DoLootDrop(applesToAdd), 20, "LootDrop");
	}

	/// <summary>
	/// Counts of zero or less do nothing. The very first drop shows the intro dialog and is raised
	/// to at least 5 apples.
	/// </summary>
	void DoLootDrop(int applesToAdd)
	{
		if (applesToAdd > 0)
		{
			if (NumLootDrops == 0)
			{
				DialogController.instance.ShowDialogForID("loot001");
				applesToAdd = Mathf.Max(5, applesToAdd);
			}
			else
			{
				DialogController.instance.ShowDialogForID("loot002", applesToAdd.ToString());
			}

			AppleCallbackThreshold = UserModel.CurrentUser.AppleCount + applesToAdd;
			// Remove, then add, keeps one subscription across repeated drops.
			UserModel.CurrentUser.PropertyChanged -= AppleAddedHandler;
			UserModel.CurrentUser.PropertyChanged += AppleAddedHandler;

			NumLootDrops++;
			PlayerPrefs.SetInt(NUM_LOOT_DROPS, NumLootDrops);

			for (int i = 0; i < applesToAdd; i++)
			{
				GameObject applePickup = Instantiate(Resources.Load("ApplePickup", typeof(GameObject))) as GameObject;
				// The angle is 90 to 269 degrees about the up axis, turning the camera's forward
				// direction to point mostly backwards. That direction is scaled by 0.1 to 3 units,
				// lifted 10 units and used as the world position.
				int angle = 180 + Random.Range(-90, 90);
				Vector3 position = Quaternion.AngleAxis (angle, Vector3.up) * Camera.main.transform.forward;
				Vector3 offset = position * Random.Range (0.1f, 3);
				offset.y += 10;
				applePickup.transform.position = offset;
			}

			// Saved so the one-hour gate holds across restarts.
			LastLootDrop = DateTime.Now;
			PlayerPrefs.SetString(LAST_LOOT_DROP, LastLootDrop.ToBinary().ToString());
		}
	}
}
