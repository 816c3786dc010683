/*
 * Holds a player's monster (its name, evolution model, active flag and worn assets) and syncs it
 * with the Parse Monsters class. Worn assets are kept as Parse object ids and turned into
 * ParseMonsterAsset objects through the Closet singleton on each read of EquippedAssets.
 * ImportDataFromParse fetches the active record by id, then on the main thread copies it in and
 * saves it locally. CopyIntoParseObject needs User to be set, and SetupAutoSavingToParse saves
 * that user whenever this monster's ParseObjectId changes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Parse;

[System.Serializable]
public sealed class MonsterModel : BaseModel
{
	public MonsterModel()
	{
		Active = true;
		Model = EvolutionController.MonsterModel.AMOEBA;
		Name = "Alf";
		CreatedAt = DateTime.UtcNow;

		equippedAssetObjectIds = new List<string>();
	}

	/// <summary>
	/// Chaining to the default constructor creates the asset id list before CopyFromParseObject
	/// adds to it, and keeps the defaults for any field the Parse object cannot supply.
	/// </summary>
	public MonsterModel(ParseMonsterObject parseMonster) : this()
	{
		CopyFromParseObject(parseMonster);
	}

	public static string DefaultSerializationFileName
	{
		get { return "user-monster-data"; }
	}

	// Properties

	private string _name;
	public string Name
	{
		get { return _name; }
		set
		{
			if (_name != value)
			{
				_name = value;
				OnPropertyChanged("Name");
			}
		}
	}

	private EvolutionController.MonsterModel _model;
	public EvolutionController.MonsterModel Model
	{
		get { return _model; }
		set
		{
			if (_model != value)
			{
				_model = value;
				OnPropertyChanged("Model");
			}
		}
	}

	private bool _active;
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

	/// <summary>
	/// Journey and User are NonSerialized, so they are null after the model is loaded from the save
	/// file.
	/// </summary>
	[NonSerialized]
	private JourneyModel _journey;
	public JourneyModel Journey
	{
		get { return _journey; }
		set
		{
			if (_journey != value)
			{
				_journey = value;
				OnPropertyChanged("Journey");
			}
		}
	}

	[NonSerialized]
	private UserModel _user;
	public UserModel User
	{
		get { return _user; }
		set
		{
			if (_user != value)
			{
				_user = value;
				OnPropertyChanged("User");
			}
		}
	}

	// ParseMonsterAsset objectIds are stored because they don't
	// track their changes in the ParseObject.  This means we have to save
	// the Parse objectIds in our model and update the model to handle changes.
	private List<string> equippedAssetObjectIds;
	/// <summary>
	/// Each read asks the Closet to convert the stored ids, so the result depends on the assets the
	/// Closet holds at that moment.
	/// </summary>
	public List<ParseMonsterAsset> EquippedAssets
	{
		get { return SA_Singleton<Closet>.instance.ConvertObjectIdsToParseMonsterAssets(equippedAssetObjectIds); }
	}

	// Functions

	public override void Save()
	{
		ObjectSerializer.Save<MonsterModel>(this, DefaultSerializationFileName);
	}

	public override void DeleteSaveFile()
	{
		ObjectSerializer.DeleteSerializationFile(DefaultSerializationFileName);
	}

	// Parse Sync

	public override void SaveToParse()
	{
		ParseMonsterObject parseObject = null;
		if (ParseObjectId != null)
		{
			parseObject = ParseObject.CreateWithoutData<ParseMonsterObject>(this.ParseObjectId);
		}
		else
		{
			parseObject = ParseObject.Create<ParseMonsterObject>();
		}

		SaveObjectToParse(parseObject);
	}

	/// <summary>
	/// Adding an id that is already worn is ignored, but the change notification fires either way.
	/// </summary>
	public void WearAsset(ParseMonsterAsset assetToWear)
	{
		string assetObjectId = assetToWear.ObjectId;
		if (!equippedAssetObjectIds.Contains(assetObjectId))
		{
			equippedAssetObjectIds.Add(assetObjectId);
		}

		OnPropertyChanged("EquippedAssets");
	}

	public void RemoveAsset(ParseMonsterAsset assetToRemove)
	{
		string assetObjectId = assetToRemove.ObjectId;
		if (equippedAssetObjectIds.Contains(assetObjectId))
		{
			equippedAssetObjectIds.Remove(assetObjectId);
		}

		OnPropertyChanged("EquippedAssets");
	}

	/// <summary>
	/// Clears the list without raising EquippedAssets; CopyFromParseObject calls this before
	/// refilling the list.
	/// </summary>
	public void RemoveAllWornAssets() {
		equippedAssetObjectIds.Clear ();
	}

	/// <summary>
	/// A null id list is replaced with an empty one and the error is reported; the method returns
	/// true in both cases.
	/// </summary>
	override public bool Validate() {
		bool hasError = false;

		if (equippedAssetObjectIds == null)
		{
			equippedAssetObjectIds = new List<string>();
			hasError = true;
		}

		if (hasError)
		{
			Debug.LogWarning("Errors found and correct in the MonsterModel object.");
			HMMixpanel.SendError("Errors found and correct in the MonsterModel object.", string.Empty);
		}

		return true;
	}

	/// <summary>
	/// Each call subscribes a new handler that raises EquippedAssets again once the Closet has
	/// fetched its assets, so ids loaded from disk can then be turned into asset objects.
	/// </summary>
	protected override void ExtraPostDeserialize () {
		Closet.OnClosetAssetsFetched += () => {
			// Rebind to the fetched assets
			OnPropertyChanged("EquippedAssets");
		};
	}

	// This data is derived from Parse and cannot be sent up.
	public void ImportDataFromParse()
	{
		new Assert (ParseObjectId).IsNotNull ();

		ParseQuery<ParseMonsterObject> query = new ParseQuery<ParseMonsterObject>()
			.WhereEqualTo ("active", true)
				.WhereEqualTo ("objectId", ParseObjectId);

		// HasData is set whether or not the fetch succeeds. On success, the copy and the local
		// save are queued to the main thread.
		query.FirstAsync()
			.ContinueWith(t =>
			{
				this.HasData = true;
				
				if (t.IsFaulted || t.IsCanceled)
				{
					Debug.LogWarning("Monster fetch failed.");
				}
				else
				{
					// we fetched the data, so it's up to date
					ParseMonsterObject monsterResult = t.Result;

					ParseProcessQueue.QueueOnMainThread(
						() => {
							CopyFromParseObject(monsterResult);
							Save();
						}
					);
				}
			});
	}

	public override void SetupAutoSavingToParse () {
		base.SetupAutoSavingToParse ();
		// Listens for a ParseObjectId change notification and then saves User to Parse, so User
		// must be set before that happens.
		PropertyChanged += (object sender, PropertyChangedEventArgs e) => {
			if (e.PropertyName == "ParseObjectId")
			{
				Debug.Log("Monster ObjectId changed, saving user object");
				User.SaveToParse();
			}
		};
	}

	// Cloud Formation

	public override void CopyFromParseObject(ParseObject parseObject)
	{
		// Anything that is not a ParseMonsterObject is treated like null and ignored.
		ParseMonsterObject monsterObject = parseObject as ParseMonsterObject;
		if (monsterObject == null) {
			Debug.LogWarning("Could not load null ParseMonsterObject.");
			return;
		}
		
		this.ParseObjectId = monsterObject.ObjectId;
		
		if (!monsterObject.IsDataAvailable)
		{
			Debug.LogWarning("Supplied Parse monster has no data beyond ObjectId (" + ParseObjectId + ")");
			return;
		}
		
		this.CreatedAt = monsterObject.CreatedAt ?? DateTime.UtcNow;
		this.Name = monsterObject.Name;
		this.Model = monsterObject.Model;

		// Worn ids are rebuilt from scratch. The loop casts each entry of equippedAssets to
		// ParseMonsterAsset, so an entry of any other type throws.
		RemoveAllWornAssets ();
				if (monsterObject.ContainsKey("equippedAssets"))
				{
					IList<object> assets = monsterObject["equippedAssets"] as IList<object>;
					
					if (assets != null)
					{
						foreach (ParseMonsterAsset asset in assets)
						{
							equippedAssetObjectIds.Add(asset.ObjectId);
						}
					}
				}
	}

	public override void CopyIntoParseObject(ParseObject parseObject)
	{
		ParseMonsterObject monsterObject = parseObject as ParseMonsterObject;
		
		monsterObject.Active = this.Active;
		monsterObject.Name = this.Name;
		monsterObject.Model = this.Model;

		// User must be set; only a reference built from its ParseObjectId is stored.
		monsterObject.User = ParseObject.CreateWithoutData<ParseUserObject>(this.User.ParseObjectId);

		// Converting ids to assets goes through the Closet, so until its customizer items are
		// downloaded the equippedAssets field is left as it was.
		if (Closet.CustomizerItemsDownloaded)
		{
			monsterObject.EquippedAssets = EquippedAssets;
		}
	}
	
	protected override string ParseClassName {
		get {
			return "Monsters";
		}
	}
}
