/*
 * Holds the part of a player's progress that other players can see: monster name, floobits, quest
 * floobits, current world and two progress percentages. It copies these to and from a Parse
 * "PublicUser" record. Each savable property raises PropertyChanged only when its value actually
 * changes. The current user's copy is kept current by ConnectToEvents, which copies data from
 * user, monster, journey and step events, and it is saved by saving the whole current user. Copies
 * of other players come from FindByParseObjectId or from quest data, and Save refuses them.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Parse;
using UnityEngine;

[Serializable]
public sealed class PublicUserModel : BaseModel
{
	/// <summary>
	/// Only the Parse id is set here; every game value keeps its default until CopyFromParseObject
	/// or the setters fill it.
	/// </summary>
	public PublicUserModel(string parseObjectId)
	{
		this.ParseObjectId = parseObjectId;
	}

	/// <summary>
	/// Builds the current user's own copy. It is flagged as such so that Save and ConnectToEvents
	/// accept it, and it starts with the user's floobits and monster name.
	/// </summary>
	public PublicUserModel(UserModel user)
	{
		this.IsCurrentUsersData = true;
		this.CopyUserData (user);
	}
	
	public PublicUserModel(ParseObject parsePublicUser)
	{
		// A record whose id matches the current user's public model counts as the current user's
		// data. CopyFromParseObject makes the same test again, so its result is the one that
		// stands.
		if (UserModel.CurrentUser.PublicModel != null && UserModel.CurrentUser.PublicModel.ParseObjectId == parsePublicUser.ObjectId) {
			this.IsCurrentUsersData = true;
		} else {
			this.IsCurrentUsersData = false;
		}
		this.CopyFromParseObject (parsePublicUser);
	}

	#region Game Data
	
	[OptionalField]
	private string _monsterName;
	[Savable]
	public string MonsterName
	{
	    get
		{
	        return _monsterName;
	    }
	    set
		{
	        if (_monsterName!=value)
			{
	            _monsterName=value;
	            OnPropertyChanged("MonsterName");
	        }
	    }
	}

	[OptionalField]
	private float _floobits;
	[Savable]
	public float Floobits
	{
	    get
		{
	        return _floobits;
	    }
	    set
		{
	        // Mathf.Approximately compares with a small relative tolerance. A change such as 10 to
	        // 10.000001 therefore counts as no change, and it is neither stored nor announced.
	        if (!Mathf.Approximately(_floobits, value))
			{
	            _floobits=value;
	            OnPropertyChanged("Floobits");
	        }
	    }
	}

	[OptionalField]
	private float _questFloobits;
	[Savable]
	public float QuestFloobits
	{
	    get
		{
	        return _questFloobits;
	    }
	    set
		{
	        if (!Mathf.Approximately(_questFloobits, value))
			{
	            _questFloobits=value;
	            OnPropertyChanged("QuestFloobits");
	        }
	    }
	}

	[OptionalField]
	private float _percentageToNextWorld;
	[Savable]
	public float PercentageToNextWorld
	{
	    get
		{
	        return _percentageToNextWorld;
	    }
	    set
		{
	        if (!Mathf.Approximately(_percentageToNextWorld, value))
			{
	            _percentageToNextWorld=value;
	            OnPropertyChanged("PercentageToNextWorld");
	        }
	    }
	}

	[OptionalField]
	private int _currentWorld;
	[Savable]
	public int CurrentWorld
	{
	    get
		{
	        return _currentWorld;
	    }
	    set
		{
	        if (_currentWorld!=value)
			{
	            _currentWorld=value;
	            OnPropertyChanged("CurrentWorld");
	        }
	    }
	}

	[OptionalField]
	private float _percentageOfDailyGoal;
	[Savable]
	public float PercentageOfDailyGoal
	{
	    get
		{
	        return _percentageOfDailyGoal;
	    }
	    set
		{
	        if (!Mathf.Approximately(_percentageOfDailyGoal, value))
			{
	            _percentageOfDailyGoal=value;
	            OnPropertyChanged("PercentageOfDailyGoal");
	        }
	    }
	}

	public bool IsCurrentUsersData
	{
	    get;
	    private set;
	}

	/// <summary>
	/// Each call adds new handlers, and the user and monster handlers are anonymous lambdas that
	/// cannot be unsubscribed, so calling this twice makes every event copy twice. A change on the
	/// user or monster copies floobits and monster name again. Journey and step events feed world
	/// progress and the daily goal. The monster handler is attached only if a monster exists at the
	/// time of the call.
	/// </summary>
	public void ConnectToEvents(UserModel user)
	{
		if (!this.IsCurrentUsersData) {
			Debug.LogError("Cannot connect events to PublicUserModel that is not the current user.");
			return;
		}
		user.PropertyChanged += (sender, e) => {
			CopyUserData(user);
		};
		if (user.Monster != null) {
			user.Monster.PropertyChanged += (sender, e) => {
				CopyUserData(user);
			};
		}
		JourneyController.JourneyUpdated += CopyJourneyData;
		StepCalculator.StepUpdateEventHandler += CopyStepData;
	}

	private void CopyJourneyData(object sender, JourneyUpdatedEventArgs e)
	{
		this.PercentageToNextWorld = e.CurrentWorldProgressPercent;
		this.CurrentWorld = e.CurrentWorld;
	}

	private void CopyStepData(object sender, StepCalculator.StepCalculatorEventArgs e)
	{
		this.PercentageOfDailyGoal = e.TodayPercentage;
	}

	/// <summary>
	/// The monster name is left as it was when the user has no monster; quest floobits and the
	/// world and goal values are not touched here.
	/// </summary>
	private void CopyUserData(UserModel user)
	{
		if (user == null) {
			throw new ArgumentNullException();
		}
		this.Floobits = user.CurrentFloobits;
		if (user.Monster != null) {
			this.MonsterName = user.Monster.Name;
		}
	}

	public override void Save()
	{
		// The current user's copy is saved as part of the whole current user. If this object is no
		// longer that user's PublicModel, an error is logged and the user is still saved.
		if (this.IsCurrentUsersData) {
			if (UserModel.CurrentUser.PublicModel != this) {
				Debug.LogError ("PublicUserModel is no longer attached to User Model.");
			}
			UserModel.CurrentUser.Save ();
		} else {
			throw new Exception ("Cannot save other users' public data!");
		}
	}

	public override void DeleteSaveFile()
	{
		throw new NotImplementedException ("Cannot delete PublicUserModels. Delete the associated user instead.");
	}

	/// <summary>
	/// The first validation of the current user's copy without a Parse id creates its cloud record;
	/// validation itself never fails. While the user's own file loads there is no current user yet.
	/// </summary>
	public override bool Validate()
	{
		if (this.parseObjectId == null && UserModel.CurrentUser != null && this == UserModel.CurrentUser.PublicModel)
			SaveToParse();
		return true;
	}

	public override void SaveToParse()
	{
		ParsePublicUser publicUser;
		// With an id, a data-less reference to the existing record is built so the save updates
		// it; without one, a new PublicUser record is created.
		if (this.ParseObjectId != null) {
			publicUser = ParseObject.CreateWithoutData<ParsePublicUser>(this.ParseObjectId);
		} else {
			publicUser = ParseObject.Create<ParsePublicUser>();
		}
		
		this.SaveObjectToParse(publicUser);
	}
	
	public override void CopyFromParseObject(ParseObject parseObject)
	{
		var parsePublicUser = parseObject as ParsePublicUser;
		this.ParseObjectId = parsePublicUser.ObjectId;
		this.MonsterName = parsePublicUser.MonsterName;
		this.Floobits = parsePublicUser.Floobits;
		this.QuestFloobits = parsePublicUser.QuestFloobits;
		this.CurrentWorld = parsePublicUser.CurrentWorld;
		this.PercentageOfDailyGoal = parsePublicUser.PercentageOfDailyGoal;
		this.PercentageToNextWorld = parsePublicUser.PercentageToNextWorld;
		// Ownership is decided again from the incoming record. The null check on the current user
		// lets this run before any user is loaded.
		if (UserModel.CurrentUser != null && UserModel.CurrentUser.PublicModel != null && UserModel.CurrentUser.PublicModel.ParseObjectId == parseObject.ObjectId) {
			this.IsCurrentUsersData = true;
		} else {
			this.IsCurrentUsersData = false;
		}
	}
	
	public override void CopyIntoParseObject(ParseObject parseObject)
	{
		var parsePublicUser = parseObject as ParsePublicUser;
		// Device creation and update times go into separate Device fields on the record.
		parsePublicUser.DeviceCreatedAt = this.CreatedAt;
		parsePublicUser.DeviceUpdatedAt = this.UpdatedAt;
		parsePublicUser.MonsterName = this.MonsterName;
		parsePublicUser.Floobits = this.Floobits;
		parsePublicUser.QuestFloobits = this.QuestFloobits;
		parsePublicUser.CurrentWorld = this.CurrentWorld;
		parsePublicUser.PercentageOfDailyGoal = this.PercentageOfDailyGoal;
		parsePublicUser.PercentageToNextWorld = this.PercentageToNextWorld;
	}

	// Query user by parse ID
	public static Task<PublicUserModel> FindByParseObjectId(string parseObjectId)
	{
		// The result is passed through a TaskCompletionSource so the caller gets a Task of the
		// model rather than of the Parse object.
		TaskCompletionSource<PublicUserModel> searchTaskSource = new TaskCompletionSource<PublicUserModel>();
		Task.Run(()=>
		{
			// Only records flagged active match the id.
			ParseQuery<ParsePublicUser> query = new ParseQuery<ParsePublicUser>()
				.WhereEqualTo ("active", true)
				.WhereEqualTo("objectId", parseObjectId);

			query.FirstAsync().ContinueWith((searchResult)=>
			{
				// Any query failure reaches callers only as cancellation; the underlying error is
				// not passed on.
				if (searchResult.IsFaulted || searchResult.IsCanceled)
				{
					searchTaskSource.SetCanceled();
				}
				else 
				{
					// This runs on a Parse continuation thread, not on Unity's main thread. A throw
					// here is handed to the returned task, or its callers would wait forever.
					try
					{
						var publicUserModel = new PublicUserModel(searchResult.Result);
						searchTaskSource.SetResult(publicUserModel);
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

	protected override string ParseClassName
	{
		get
		{
			// Name of the Parse class this model is stored in.
			return "PublicUser";
		}
	}

	#endregion
}
