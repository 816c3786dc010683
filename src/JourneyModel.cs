/*
 * Keeps a player's progress through the game's worlds: whether the journey is active, which world
 * they are in and when they entered it, and which quest keys they have earned and used. Keys live
 * in two comma-separated strings, and the KeysEarned and KeysUsed properties build a fresh list
 * from them on every read, so a caller must assign a changed list back for it to stick. HasKeysFor
 * and HasUnlocked check those lists for each world. Validate repairs null key strings and
 * back-fills keys for worlds already passed, and the Copy methods move the raw strings to and from
 * the Parse Journey class unchanged.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Parse;

[System.Serializable]
public class JourneyModel : BaseModel
{
	/// <summary>
	/// A new journey starts active in world 0 with no keys, EnteredCurrentWorld is taken from the
	/// local clock, and HasData marks the journey as worth saving.
	/// </summary>
	public JourneyModel()
	{
		Active = true;
		CurrentWorld = 0;
		EnteredCurrentWorld = DateTime.Now;
		KeysEarned = new List<QuestKey>();
		KeysUsed = new List<QuestKey>();
		HasData = true;
	}

	public static string DefaultSerializationFileName
	{
		get { return "user-monster-journey-data"; }
	}

	// Properties

	[OptionalFieldAttribute]
	private bool _active;
	[Savable]
	public bool Active
	{
		get { return _active; }
		set
		{
			if (_active != value)
			{
				_active = value;
				OnPropertyChanged("Active");
			}
		}
	}

	[OptionalFieldAttribute]
	private int _currentWorld;
	[Savable]
	public int CurrentWorld
	{
		get { return _currentWorld; }
		set
		{
			if (_currentWorld != value)
			{
				_currentWorld = value;
				OnPropertyChanged("CurrentWorld");
			}
		}
	}
	
	[OptionalFieldAttribute]
	private DateTime _enteredCurrentWorld;
	[Savable]
	public DateTime EnteredCurrentWorld
	{
		get { return _enteredCurrentWorld; }
		set
		{
			if (_enteredCurrentWorld != value)
			{
				_enteredCurrentWorld = value;
				OnPropertyChanged("EnteredCurrentWorld");
			}
		}
	}

	/// <summary>
	/// Backing store for KeysEarned, for example "FruitForest,IceWorld"; it is saved locally and
	/// sent to Parse exactly as stored.
	/// </summary>
	[OptionalFieldAttribute]
	private string _keysEarned = string.Empty;

	// Immutable to prevent fields from being forcibly changed
	[Savable]
	public List<QuestKey> KeysEarned
	{
		// Each read splits and parses the string again, ignoring case. Empty entries, such as the
		// single one an empty string yields, are skipped, and unparseable entries are reported and
		// dropped, so the list can be shorter than the number of stored entries.
		get {
			List<QuestKey> result = new List<QuestKey>();
			
			string[] splitResults = _keysEarned.Split(',');
			
			foreach (string keyString in splitResults)
			{
				if (keyString == string.Empty) continue;
				
				try
				{
					result.Add((QuestKey)Enum.Parse(typeof(QuestKey), keyString, true));
				}
				catch
				{
					HMMixpanel.SendError("JourneyModel: Invalid KeysEarned",
					                     string.Format("Key string was '{0}'", keyString));
				}
			}
			
			return result;
		}
		// Each key goes in front of the string built so far, so the order is reversed: [IceWorld,
		// FruitForest] becomes "IceWorld," then "FruitForest,IceWorld,", and the trim leaves
		// "FruitForest,IceWorld". An empty list leaves an empty string. The change check compares
		// strings, so the same keys in a new order still raise KeysEarned.
		set {
			string keyValuesString = string.Empty;
			
			foreach (QuestKey key in value)
			{
				keyValuesString = string.Format("{0},{1}", key, keyValuesString);
			}
			// Trim trailing ','
			if (keyValuesString.Length > 1) keyValuesString = keyValuesString.Substring(0, keyValuesString.Length - 1);
			
			if (keyValuesString != _keysEarned)
			{
				_keysEarned = keyValuesString;
				
				OnPropertyChanged("KeysEarned");
			}
		}
	}

	[OptionalFieldAttribute]
	private string _keysUsed = string.Empty;

	[Savable]
	public List<QuestKey> KeysUsed
	{
		// Parsed the same way as KeysEarned, but invalid entries are reported under the KeysUsed
		// error.
		get {
			List<QuestKey> result = new List<QuestKey>();
			
			string[] splitResults = _keysUsed.Split(',');
			
			foreach (string keyString in splitResults)
			{
				if (keyString == string.Empty) continue;
				
				try
				{
					result.Add((QuestKey)Enum.Parse(typeof(QuestKey), keyString, true));
				}
				catch
				{
					HMMixpanel.SendError("JourneyModel: Invalid KeysUsed",
					                     string.Format("Key string was '{0}'", keyString));
				}
			}
			
			return result;
		}
		set {
			string keyValuesString = string.Empty;
			
			foreach (QuestKey key in value)
			{
				keyValuesString = string.Format("{0},{1}", key, keyValuesString);
			}
			// Trim trailing ','
			if (keyValuesString.Length > 1) keyValuesString = keyValuesString.Substring(0, keyValuesString.Length - 1);
			
			if (keyValuesString != _keysUsed)
			{
				_keysUsed = keyValuesString;
				
				OnPropertyChanged("KeysUsed");
			}
		}
	}

	/// <summary>
	/// The key getters call Split on these strings, which throws on null, so nulls are reset before
	/// EnsurePlayerHasKeysForAllPastWorlds reads them. Always returns true.
	/// </summary>
	override public bool Validate () {
		// Handle edge cases introduced in earlier versions
		if (_keysEarned == null)
		{
			_keysEarned = string.Empty;
		}
		if (_keysUsed == null)
		{
			_keysUsed = string.Empty;
		}

		EnsurePlayerHasKeysForAllPastWorlds ();

		return true;
	}
	
	public override void Save()
	{
		ObjectSerializer.Save<JourneyModel>(this, DefaultSerializationFileName);
	}
	
	public override void DeleteSaveFile()
	{
		ObjectSerializer.DeleteSerializationFile(DefaultSerializationFileName);
	}

	/// <summary>
	/// Checks used keys. Friendly Pasture is always open, Alien City needs both of its keys, and a
	/// world not in the switch counts as unlocked. The world's index must be below NumberOfWorlds.
	/// </summary>
	public bool HasUnlocked(World world)
	{
		new Assert((int)world, "JourneyModel.CurrentWorldUnlocked").IsLessThan(JourneyController.NumberOfWorlds);

		switch (world)
		{
		case World.FriendlyPasture:
			return true;
		case World.IceWorld:
			return KeysUsed.Contains(QuestKey.IceWorld);
		case World.FruitForest:
			return KeysUsed.Contains(QuestKey.FruitForest);
		case World.DinoBeach:
			return KeysUsed.Contains(QuestKey.DinoBeach);
		case World.AlienCity:
			return (KeysUsed.Contains(QuestKey.AlienCity1) && KeysUsed.Contains(QuestKey.AlienCity2));
		}
		return true;
	}
	
	/// <summary>
	/// Same rules as HasUnlocked but checked against earned keys, so a world's keys can be earned
	/// before the world is unlocked.
	/// </summary>
	public bool HasKeysFor(World world)
	{
		new Assert((int)world, "JourneyModel.HasKeysForCurrentWorld").IsLessThan(JourneyController.NumberOfWorlds);

		switch (world)
		{
		case World.FriendlyPasture:
			return true;
		case World.IceWorld:
			return KeysEarned.Contains(QuestKey.IceWorld);
		case World.FruitForest:
			return KeysEarned.Contains(QuestKey.FruitForest);
		case World.DinoBeach:
			return KeysEarned.Contains(QuestKey.DinoBeach);
		case World.AlienCity:
			return (KeysEarned.Contains(QuestKey.AlienCity1) && KeysEarned.Contains(QuestKey.AlienCity2));
		}
		return true;
	}

	/// <summary>
	/// Returns the first unearned key in a fixed order; AlienCity2 is also returned once every key
	/// has been earned.
	/// </summary>
	public QuestKey NextKeyNeeded()
	{
		if (!KeysEarned.Contains(QuestKey.IceWorld))
		{
			return QuestKey.IceWorld;
		}
		else if (!KeysEarned.Contains(QuestKey.FruitForest))
		{
			return QuestKey.FruitForest;
		}
		else if (!KeysEarned.Contains(QuestKey.DinoBeach))
		{
			return QuestKey.DinoBeach;
		}
		else if (!KeysEarned.Contains(QuestKey.AlienCity1))
		{
			return QuestKey.AlienCity1;
		}
		else
		{
			return QuestKey.AlienCity2;
		}
	}

	/// <summary>
	/// Each check runs on its own and compares CurrentWorld with a World value's integer, so one
	/// call can award several keys when CurrentWorld has passed several worlds.
	/// </summary>
	private void EnsurePlayerHasKeysForAllPastWorlds()
	{
		// Each key is earned and also used, so a past world shows as unlocked.
		if (CurrentWorld >= (int)World.AlienCity && !HasKeysFor(World.DinoBeach)) {
			Debug.LogWarning("Awarding previously un-earned key for Dino Beach.");
			JourneyController.EarnKey(QuestKey.DinoBeach);
			JourneyController.UseKey(QuestKey.DinoBeach);
		}

		if (CurrentWorld >= (int)World.DinoBeach && !HasKeysFor(World.FruitForest))
		{
			Debug.LogWarning("Awarding previously un-earned key for Fruit Forest.");
			JourneyController.EarnKey(QuestKey.FruitForest);
			JourneyController.UseKey(QuestKey.FruitForest);
		}
		
		if (CurrentWorld >= (int)World.FruitForest && !HasKeysFor(World.IceWorld))
		{
			Debug.LogWarning("Awarding previously un-earned key for IceWorld.");
			JourneyController.EarnKey(QuestKey.IceWorld);
			JourneyController.UseKey(QuestKey.IceWorld);
		}
	}

	// Game world eventing

	public World? NextWorld(World world)
	{
		// With NumberOfWorlds at 5, world 3 gives 4 and world 4 gives null, because 5 is past the
		// last valid index.
		if ((int)world + 1 < JourneyController.NumberOfWorlds)
		{
			return (World)((int)world + 1);
		}
		else
		{
			return null;
		}
	}
	
	public World? NextWorld()
	{
		return NextWorld((World)CurrentWorld);
	}
	
	// Parse Sync

	public override void SaveToParse()
	{
		// A known ObjectId refers to the existing Journey row by reference; otherwise a new Parse
		// object is created and passed to SaveObjectToParse.
		ParseJourneyObject parseObject = null;
		if (ParseObjectId != null)
		{
			parseObject = ParseObject.CreateWithoutData<ParseJourneyObject>(this.ParseObjectId);
		}
		else
		{
			parseObject = ParseObject.Create<ParseJourneyObject>();
		}
		
		SaveObjectToParse(parseObject);
	}

	protected override string ParseClassName {
		get {
			return "Journey";
		}
	}
	
	public override void CopyFromParseObject(ParseObject parseObject)
	{
		// A null argument leaves the model unchanged. An object that holds only an ObjectId still
		// updates ParseObjectId before this method returns.
		if (parseObject == null) {
			UnityEngine.Debug.LogWarning("Could not load null ParseObject.");
			return;
		}
		
		this.ParseObjectId = parseObject.ObjectId;

		if (!parseObject.IsDataAvailable)
		{
			UnityEngine.Debug.LogWarning("Supplied Parse object has no data beyond ObjectId (" + ParseObjectId + ")");
			return;
		}

		CreatedAt = parseObject.CreatedAt ?? DateTime.UtcNow;

		Active = parseObject.Get<bool>("active");
		CurrentWorld = parseObject.Get<int>("currentWorld");
		EnteredCurrentWorld = parseObject.Get<DateTime>("enteredCurrentWorld");
		// The key strings go straight into the fields and bypass the setters, so no KeysEarned or
		// KeysUsed change is raised here.
		_keysEarned = parseObject.Get<string>("keysEarned");
		_keysUsed = parseObject.Get<string>("keysUsed");
	}
	
	public override void CopyIntoParseObject(ParseObject parseObject)
	{
		if (ParseObjectId != null) parseObject.ObjectId = ParseObjectId;
		parseObject["active"] = Active;

		parseObject["currentWorld"] = CurrentWorld;
		parseObject["enteredCurrentWorld"] = EnteredCurrentWorld;
		parseObject["keysEarned"] = _keysEarned;
		parseObject["keysUsed"] = _keysUsed;
	}
}
