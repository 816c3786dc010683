using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Parse;

/// <summary>
/// Local and cloud model of one team. Only the owner pushes changes to Parse; every member can pull
/// them down.
/// </summary>
[System.Serializable]
public sealed class GamePodModel : BaseModel
{
	private const string DefaultPodName = "Team Monster";

	// This is the player that is the host/founder of the pod.
	public GamePodModel(bool createAsOwner = true)
	{
		// The constructor reads CurrentUser for the starting currency and the owner, so a user
		// must be signed in before a pod is built.
		new Assert (UserModel.CurrentUser).IsNotNull ();

		Active = true;
		PodName = DefaultPodName;

		List<PublicUserModel> newPlayers = new List<PublicUserModel>();

		HasData = true;
		// A new pod starts with the creating user's own currency as its shared total.
		PodTotalFloobits = UserModel.CurrentUser.CurrentFloobits;

		// Pass false when the pod is filled from Parse afterwards. Owner then stays null and
		// Players starts empty.
		if (createAsOwner)
		{
			// Setup GamePod ownership
			Owner = UserModel.CurrentUser.PublicModel;
			newPlayers.Add(Owner);
		}

		// Assign all the players
		_players = newPlayers;
	}

	public static string DefaultSerializationFileName
	{
		get { return "game-pod"; }
	}

	// Properties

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
	private float _podTotalFloobits;

	[Savable]
	public float PodTotalFloobits
	{
		get { return _podTotalFloobits; }
		set
		{
			if (_podTotalFloobits != value)
			{
				_podTotalFloobits = value;
				OnPropertyChanged("PodTotalFloobits");
			}
		}
	}
	
	private string _podName;
	[Savable]
	public string PodName
	{
		get { return _podName; }
		set
		{
			if (_podName != value)
			{
				_podName = value;
				OnPropertyChanged("PodName");
			}
		}
	}

	private List<PublicUserModel> _players;
	[Savable]
	public List<PublicUserModel> Players
	{
		get { return _players; }
		private set
		{
			_players = value;

			OnPropertyChanged("Players");
		}
	}

	private PublicUserModel _owner;
	[Savable]
	public PublicUserModel Owner {
		get { return _owner; }
		private set {
			_owner = value;

			OnPropertyChanged("Owner");
		}
	}

	/// <summary>
	/// Compares Parse object ids, not references. A pod or user that has never been saved has a
	/// null id and so never counts as owned.
	/// </summary>
	public bool AmITheOwner()
	{
		if (Owner == null ||
		    UserModel.CurrentUser.PublicModel == null)
		{
			return false;
		}

		return Owner.ParseObjectId == UserModel.CurrentUser.PublicModel.ParseObjectId;
	}

	public override void SaveToParse ()
	{
		// Members who aren't the owner never write the pod, so a second device can't overwrite the
		// owner's name or player list.
		if (!AmITheOwner())
		{
			// Only update the pod in Parse if we own it
			return;
		}

		ParseGamePodObject parseObject = null;
		if (ParseObjectId != null)
		{
			parseObject = ParseObject.CreateWithoutData<ParseGamePodObject>(this.ParseObjectId);
		}
		else
		{
			// Establish new game pod (for owners only)
			// Only start tracking this object with Parse once we save it
			parseObject = ParseObject.Create<ParseGamePodObject>();
		}

		// Save() still writes the local file when this returns early. Only the cloud write is
		// skipped.
		SaveObjectToParse(parseObject);
	}

	public override void Save ()
	{
		// Don't save if we don't have any data!
		if (this.HasData)
		{
			ObjectSerializer.Save<GamePodModel>(this, DefaultSerializationFileName);
		}
		else
		{
			Debug.Log("Not saving empty GamePod.");
		}
	}

	public override void DeleteSaveFile ()
	{
		ObjectSerializer.DeleteSerializationFile(DefaultSerializationFileName);
	}

	public void AddUserFloobitDelta(float floobitDelta)
	{
		// Changes only the local total. The server total follows through the increment in
		// CopyIntoParseObject.
		this.PodTotalFloobits += floobitDelta;
	}

	public override bool Validate()
	{
		if (this.PodTotalFloobits < 0)
		{
			HMMixpanel.SendError(
				String.Format("GamePod {0} has negative floobits.", this.ParseObjectId),
				String.Empty);

			return false;
		}
		return true;
	}

	// ** Game Pod Cloud Formation

	public Task<ParseGamePodObject> SearchForParseData()
	{
		// Needs CurrentUser.PublicModel with a Parse id. The query compares that pointer against
		// the "players" array.
		ParsePublicUser playerPublicUser = ParseObject.CreateWithoutData<ParsePublicUser>(UserModel.CurrentUser.PublicModel.ParseObjectId);

		ParseQuery<ParseGamePodObject> query = new ParseQuery<ParseGamePodObject>()
			.WhereEqualTo("players", playerPublicUser)
				.WhereEqualTo("active", true)
				.Include("owner")
				.Include("players")
				.Limit(1);

		// FirstAsync faults when no active pod has this player, so callers must treat a fault as
		// "no pod found".
		return query.FirstAsync();
	}

	public static Task<GamePodModel> FindByParseObjectId(string parseObjectId)
	{
		var searchTaskSource = new TaskCompletionSource <GamePodModel>();

		// The query only starts the request. The result comes from the ContinueWith callback,
		// which may run off the main thread.
		Task.Run(() => {
			ParseQuery<ParseGamePodObject> query = new ParseQuery<ParseGamePodObject>();
			query.GetAsync(parseObjectId)
				.ContinueWith((Task<ParseGamePodObject> searchResult) => {
					// Convert result into target GamePodModel
					if (searchResult.IsFaulted || searchResult.IsCanceled)
					{
						// Report the issue
						searchTaskSource.SetCanceled();
					}
					else
					{
						ParseObject parseResult = searchResult.Result;
						
						// A throw below is handed to the returned task, or its callers would wait
						// forever.
						try
						{
							// false keeps this user from becoming owner of a pod that was fetched,
							// not created.
							GamePodModel result = new GamePodModel(false);
							result.CopyFromParseObject(parseResult);
							// Writes the local save file from the continuation thread.
							result.Save();
							
							// Tell the world the game pod has been retrieved!
							searchTaskSource.SetResult(result);
						}
						catch (Exception e)
						{
							searchTaskSource.SetException(e);
						}
					}
				});

		});

		return searchTaskSource.Task;
	}

	// Syncs data from Parse for this GamePod
	public new void ImportDataFromParse()
	{	
		// Stop listening for signals related to this import, we have arrived
		NetworkMonitor.OnConnectionEstablished -= ImportDataFromParse;
		// Both handlers are removed first, so a queued retry can't be subscribed twice or fire
		// again after it runs.
		LoginController.OnParseLoginComplete -= ImportDataFromParse;
		
		if (ParseObjectId == null)
		{
			Debug.LogWarning(String.Format("Can't import {0} data, no Parse ObjectId.", this.GetType()));
			return;
		}
		
		if (!NetworkMonitor.ConnectionAvailable)
		{
			Debug.LogWarning(String.Format("Connection offline, queuing {0} import for later.", this.GetType()));
			NetworkMonitor.OnConnectionEstablished += ImportDataFromParse;
			return;
		}
		
		if (!LoginController.LoggedInToParse)
		{
			Debug.LogWarning(String.Format("Not logged into Parse, queuing {0} import for later.", this.GetType()));
			LoginController.OnParseLoginComplete += ImportDataFromParse;
			return;
		}
		
		ParseQuery<ParseGamePodObject> query = new ParseQuery<ParseGamePodObject>()
			.WhereEqualTo("objectId", ParseObjectId)
				.WhereEqualTo("active", true)
				.Include("owner")
				.Include("players")
				.Limit(1);
		
		// The continuation hands its work to the main thread because it changes model state and
		// raises property events.
		query.FirstAsync().ContinueWith(task => {
			ParseProcessQueue.QueueOnMainThread( () => {
				// Do the processing on the main thread
				
				if (task.IsFaulted || task.IsCanceled)
				{
					Debug.LogWarning("Unable to import Parse GamePod data.");
					GamePodController.SearchForGamePodOnParse();
				}
				else
				{
                    ParseGamePodObject gamePodResult = task.Result;
                    
                    // The pod may still exist without us in it. In that case we look for a
                    // different pod instead of keeping stale data.
                    if (gamePodResult.HasMeAsAPlayer())
                    {
                        // Game pod is still valid for us
                        CopyFromParseObject(gamePodResult);
                        Save();
                    }
                    else
                    {
                        // Search for a new game pod
                        GamePodController.SearchForGamePodOnParse();
                    }
				}
			});
		});
	}
	
	public override void DisconnectFromEvents()
	{
		base.DisconnectFromEvents();
		
		NetworkMonitor.OnConnectionEstablished -= ImportDataFromParse;
		LoginController.OnParseLoginComplete -= ImportDataFromParse;
	}

	// ** Cloud Formation

	override public void CopyIntoParseObject(ParseObject parseObject)
	{
		parseObject.ObjectId = this.ParseObjectId;
		parseObject["podName"] = this.PodName;
		parseObject["active"] = this.Active;

		// Owner must be set. A pod built with createAsOwner false and never filled throws here.
		if (Owner.ParseObjectId != null)
		{
			parseObject["owner"] = ParseObject.CreateWithoutData<ParsePublicUser>( Owner.ParseObjectId );
		}
		else
		{
			Debug.LogWarning("GamePod " + ParseObjectId + " has no owner!");
		}

		// Sends the change as an atomic increment instead of overwriting, so other members'
		// concurrent changes add up. Example: server 100, local 130, increment 30.
		if (parseObject.ContainsKey("podTotalFloobits"))
		{
			float floobitDelta = this.PodTotalFloobits - parseObject.Get<float>("podTotalFloobits");
			parseObject.Increment("podTotalFloobits", floobitDelta);
		}
		else
		{
			// The first time, before the key exists, the total is set.
			parseObject["podTotalFloobits"] = this.PodTotalFloobits;
		}

		List<ParseObject> tempPlayers = new List<ParseObject>();
		foreach (PublicUserModel player in this.Players)
		{
			if (player.ParseObjectId == null)
			{
				// Don't save players that we don't know about.
				// This would be bad data.
				Debug.LogWarning(String.Format("Cannot save player {0} into GamePod, has no ParseObjectId",
				                                  player.MonsterName));
			}
			else
			{
				ParsePublicUser playerUser = ParseObject.CreateWithoutData<ParsePublicUser>( player.ParseObjectId );
				tempPlayers.Add(playerUser);
			}
		}
		// Replaces the whole server list, so players without an id are dropped from Parse.
		parseObject["players"] = tempPlayers;
	}

	public override void CopyFromParseObject(ParseObject parseObject)
	{
		this.ParseObjectId = parseObject.ObjectId;
		// A direct cast, so a missing "active" field throws instead of defaulting to false.
		this.Active = (bool)parseObject["active"];
		this.PodName = parseObject["podName"] as string;
		// The owner's first save sets the total (see CopyIntoParseObject); until then there is none.
		if (parseObject.ContainsKey("podTotalFloobits"))
		{
			this.PodTotalFloobits = parseObject.Get<float>("podTotalFloobits");
		}

		// Makes a new Owner object on every import, so references held to the old owner go stale.
		Owner = new PublicUserModel(parseObject["owner"] as ParseObject);

		// update our players
		foreach (ParseObject player in (parseObject["players"] as IEnumerable))
		{
			PublicUserModel playModel = FindPlayerByParseObject(player);
			if (playModel != null)
			{
				// This person was already in the pod
				playModel.CopyFromParseObject(player);
			}
			else
			{
				// This player is unknown, we didn't have them to start with
				Players.Add(new PublicUserModel(player));
				OnPropertyChanged("Players");
			}
		}
		
		// Look for players currently in our pod, who aren't in the Parse model
		List<string> playerParseIdsToDelete = new List<string>();
		// Second pass collects ids absent from the server list. Removal happens afterwards because
		// changing Players inside this foreach would throw.
		foreach (PublicUserModel playModel in Players)
		{
			bool userFound = false;
			
			foreach (ParseObject player in (parseObject["players"] as IEnumerable))
			{
				if (player.ObjectId == playModel.ParseObjectId)
				{
					// Found player in Parse list, and in our list - OK
					userFound = true;
				}
			}
			
			if (!userFound)
			{
				MonoBehaviour.print( "Removing user from game pod: " + playModel.ParseObjectId );
				playerParseIdsToDelete.Add(playModel.ParseObjectId);
			}
		}

		if (playerParseIdsToDelete.Count > 0)
		{
			// Remove missing players from our local model
			Players.RemoveAll((PublicUserModel player) => {
				// Local players whose ids are null are removed too, since no server player matches
				// them.
				return playerParseIdsToDelete.Contains(player.ParseObjectId);
			});

			OnPropertyChanged("Players");
		}

		this.HasData = true;
	}

	private PublicUserModel FindPlayerByParseObject(ParseObject player)
	{
		foreach (PublicUserModel playerModel in Players)
		{
			if (playerModel != null &&
			    playerModel.ParseObjectId == player.ObjectId)
			{
				return playerModel;
			}
		}
		return null;
	}

	protected override string ParseClassName
	{
		get {
			return "GamePod";
		}
	}
}
