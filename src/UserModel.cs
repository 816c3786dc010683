using System;
using System.Runtime.Serialization;
using Parse;
using UnityEngine;

/// <summary>
/// The player: steps, currencies, settings and tutorial progress, saved to its own file and to the
/// player's Parse user. The monster is saved to its own file; the public slice of the player's
/// progress (PublicModel) is saved with the user.
/// </summary>
[Serializable]
public sealed class UserModel : BaseModel
{
	public UserModel()
	{
		PublicModel = new PublicUserModel(this);
		HasData = true;
	}

	private static UserModel currentUser;
	/// <summary>
	/// Null until a user is set as current.
	/// </summary>
	public static UserModel CurrentUser
	{
		get { return currentUser; }
	}

	public static string DefaultSerializationFileName
	{
		get { return "user-data"; }
	}

	/// <summary>
	/// Makes this the current user and lets its public model follow its changes.
	/// </summary>
	public void SetAsCurrentUser()
	{
		currentUser = this;
		PublicModel.ConnectToEvents(this);
	}

	#region Properties

	[NonSerialized]
	private MonsterModel _monster;
	public MonsterModel Monster
	{
		get { return _monster; }
		set
		{
			if (_monster != value)
			{
				_monster = value;
				OnPropertyChanged("Monster");
			}
		}
	}

	public PublicUserModel PublicModel { get; private set; }

	private float _currentFloobits;
	[Savable("currentFloobits")]
	public float CurrentFloobits
	{
		get { return _currentFloobits; }
		set
		{
			if (!Mathf.Approximately(_currentFloobits, value))
			{
				_currentFloobits = value;
				OnPropertyChanged("CurrentFloobits");
			}
		}
	}

	private int _totalSteps;
	[Savable("totalSteps")]
	public int TotalSteps
	{
		get { return _totalSteps; }
		set
		{
			if (_totalSteps != value)
			{
				_totalSteps = value;
				OnPropertyChanged("TotalSteps");
			}
		}
	}

	private int _todaysStepTotal;
	[Savable("todaysStepTotal")]
	public int TodaysStepTotal
	{
		get { return _todaysStepTotal; }
		set
		{
			if (_todaysStepTotal != value)
			{
				_todaysStepTotal = value;
				OnPropertyChanged("TodaysStepTotal");
			}
		}
	}

	private DateTime _lastStepUpdate;
	[Savable("lastStepUpdate")]
	public DateTime LastStepUpdate
	{
		get { return _lastStepUpdate; }
		set
		{
			if (_lastStepUpdate != value)
			{
				_lastStepUpdate = value;
				OnPropertyChanged("LastStepUpdate");
			}
		}
	}

	private int _dailyStepGoal;
	[Savable("dailyStepGoal")]
	public int DailyStepGoal
	{
		get { return _dailyStepGoal; }
		set
		{
			if (_dailyStepGoal != value)
			{
				_dailyStepGoal = value;
				OnPropertyChanged("DailyStepGoal");
			}
		}
	}

	private float _historicalStepAverage;
	/// <summary>
	/// Average steps per day over the tracker's history; 0 until history has been fetched.
	/// </summary>
	[Savable("historicalStepAverage")]
	public float HistoricalStepAverage
	{
		get { return _historicalStepAverage; }
		set
		{
			if (!Mathf.Approximately(_historicalStepAverage, value))
			{
				_historicalStepAverage = value;
				OnPropertyChanged("HistoricalStepAverage");
			}
		}
	}

	private float _currentStepAverage;
	/// <summary>
	/// Average steps per day over the recent days of the tracker's history.
	/// </summary>
	[Savable("currentStepAverage")]
	public float CurrentStepAverage
	{
		get { return _currentStepAverage; }
		set
		{
			if (!Mathf.Approximately(_currentStepAverage, value))
			{
				_currentStepAverage = value;
				OnPropertyChanged("CurrentStepAverage");
			}
		}
	}

	private int _coinCount;
	[Savable("coinCount")]
	public int CoinCount
	{
		get { return _coinCount; }
		set
		{
			if (_coinCount != value)
			{
				_coinCount = value;
				OnPropertyChanged("CoinCount");
			}
		}
	}

	private int _appleCount;
	[Savable("appleCount")]
	public int AppleCount
	{
		get { return _appleCount; }
		set
		{
			if (_appleCount != value)
			{
				_appleCount = value;
				OnPropertyChanged("AppleCount");
			}
		}
	}

	private bool _notificationsEnabled;
	[Savable("notificationsEnabled")]
	public bool NotificationsEnabled
	{
		get { return _notificationsEnabled; }
		set
		{
			if (_notificationsEnabled != value)
			{
				_notificationsEnabled = value;
				OnPropertyChanged("NotificationsEnabled");
			}
		}
	}

	private int _tutorialCheckpoint;
	/// <summary>
	/// 0 before the tutorial starts; TutorialContext.TutorialCheckpoint.TutorialComplete (4) once it is done.
	/// </summary>
	[Savable("tutorialCheckpoint")]
	public int TutorialCheckpoint
	{
		get { return _tutorialCheckpoint; }
		set
		{
			if (_tutorialCheckpoint != value)
			{
				_tutorialCheckpoint = value;
				OnPropertyChanged("TutorialCheckpoint");
			}
		}
	}

	#endregion

	#region Saving

	public override void Save()
	{
		ObjectSerializer.Save<UserModel>(this, DefaultSerializationFileName);
	}

	public override void DeleteSaveFile()
	{
		ObjectSerializer.DeleteSerializationFile(DefaultSerializationFileName);
	}

	public override bool Validate()
	{
		if (PublicModel == null)
		{
			PublicModel = new PublicUserModel(this);
		}
		return true;
	}

	/// <summary>
	/// The public model follows the user to Parse. Once it has its Parse id, the user row is saved
	/// again so it can point to it.
	/// </summary>
	public override void SetupAutoSavingToParse()
	{
		base.SetupAutoSavingToParse();
		PublicModel.SetupAutoSavingToParse();
		PublicModel.PropertyChanged += (sender, e) => {
			if (e.PropertyName == "ParseObjectId")
			{
				SaveToParse();
			}
		};
	}

	/// <summary>
	/// The Parse row of a user is the signed-in account itself. Before the first login the save
	/// waits for it.
	/// </summary>
	public override void SaveToParse()
	{
		ParseUserObject parseUser = ParseObjectId != null ? ParseObject.CreateWithoutData<ParseUserObject>(ParseObjectId) : ParseUserObject.GetMyUser();
		if (parseUser == null)
		{
			LoginController.OnParseLoginComplete -= SaveToParse;
			LoginController.OnParseLoginComplete += SaveToParse;
			return;
		}
		SaveObjectToParse(parseUser);
	}

	#endregion

	#region Cloud Formation

	/// <summary>
	/// Only the fields the Parse user holds are copied, so a fresh account leaves local values alone.
	/// </summary>
	public override void CopyFromParseObject(ParseObject parseObject)
	{
		ParseObjectId = parseObject.ObjectId;
		if (parseObject.ContainsKey("totalSteps")) TotalSteps = parseObject.Get<int>("totalSteps");
		if (parseObject.ContainsKey("todaysStepTotal")) TodaysStepTotal = parseObject.Get<int>("todaysStepTotal");
		if (parseObject.ContainsKey("currentFloobits")) CurrentFloobits = parseObject.Get<float>("currentFloobits");
		if (parseObject.ContainsKey("dailyStepGoal")) DailyStepGoal = parseObject.Get<int>("dailyStepGoal");
		if (parseObject.ContainsKey("coinCount")) CoinCount = parseObject.Get<int>("coinCount");
		if (parseObject.ContainsKey("appleCount")) AppleCount = parseObject.Get<int>("appleCount");
		if (parseObject.ContainsKey("notificationsEnabled")) NotificationsEnabled = parseObject.Get<bool>("notificationsEnabled");
		if (parseObject.ContainsKey("tutorialCheckpoint")) TutorialCheckpoint = parseObject.Get<int>("tutorialCheckpoint");
		if (parseObject.ContainsKey("publicUser")) PublicModel.ParseObjectId = (parseObject["publicUser"] as ParseObject).ObjectId;
	}

	public override void CopyIntoParseObject(ParseObject parseObject)
	{
		parseObject["totalSteps"] = TotalSteps;
		parseObject["todaysStepTotal"] = TodaysStepTotal;
		parseObject["currentFloobits"] = CurrentFloobits;
		parseObject["dailyStepGoal"] = DailyStepGoal;
		parseObject["coinCount"] = CoinCount;
		parseObject["appleCount"] = AppleCount;
		parseObject["notificationsEnabled"] = NotificationsEnabled;
		parseObject["tutorialCheckpoint"] = TutorialCheckpoint;
		if (PublicModel.ParseObjectId != null)
		{
			parseObject["publicUser"] = ParseObject.CreateWithoutData<ParsePublicUser>(PublicModel.ParseObjectId);
		}
		if (Monster != null && Monster.ParseObjectId != null)
		{
			parseObject["currentMonster"] = ParseObject.CreateWithoutData<ParseMonsterObject>(Monster.ParseObjectId);
		}
	}

	protected override string ParseClassName
	{
		get { return "_User"; }
	}

	#endregion
}
