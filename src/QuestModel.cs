/*
 * Represents one shared quest: a time window, a floobit goal that every listed player must reach,
 * the key the quest provides, and its players' public data. It is mirrored to and from a Parse
 * "Quests" record. Dates are stored in UTC and returned in local time. ComputeStatus turns the
 * dates, the Succeeded flag and the players' quest floobits into a Status, and each property
 * change is passed to QuestController. Quests are stored only through QuestCollection, so Save and
 * DeleteSaveFile throw.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Parse;
using UnityEngine;

[Serializable]
public sealed class QuestModel : BaseModel
{
    private const string TimeFormat = "{0}:{1,2:00}:{2,2:00}";

    /// <summary>
    /// A current user must exist. A new quest starts active, not succeeded, with no players and the
    /// IceWorld key, and it is already subscribed to QuestController.
    /// </summary>
    public QuestModel()
    {
        new Assert(UserModel.CurrentUser).IsNotNull();
        this.Active = true;
        this.Players = new List<PublicUserModel>();
        this.ProvidesKey = QuestKey.IceWorld;
        this.Succeeded = false;
        ConnectToEvents();
    }

    /// <summary>
    /// The new modifier hides the base member, so this name applies only when accessed through
    /// QuestModel.
    /// </summary>
    public static new string DefaultSerializationFileName
    {
        get
        {
            return "quest-model";
        }
    }
    
    [OptionalField]
    private bool _active;
    [Savable]
    public bool Active
    {
        get
        {
            return _active;
        }
        set
        {
            if (_active != value)
            {
                _active = value;
                OnPropertyChanged("Active");   
            }
        }
    }
    
    [OptionalField]
    private DateTime _startDate;
    [Savable]
    public DateTime StartDate
    {
        get
        {
            // Kind is forced to Utc before converting, so the stored value is always read as UTC.
            // Example: with 10:00 stored, a UTC+2 zone returns 12:00 local.
            return DateTime.SpecifyKind(_startDate, DateTimeKind.Utc).ToLocalTime();
        }
        set
        {
            // ToUniversalTime treats Local and Unspecified values as local time and leaves Utc
            // values unchanged, so the field holds UTC whatever the caller passes.
            DateTime universalValue = DateTime.SpecifyKind(value.ToUniversalTime(), DateTimeKind.Utc);
            if (_startDate != universalValue)
            {
                _startDate = universalValue;
                OnPropertyChanged("StartDate");   
            }
        }
    }
    
    [OptionalField]
    private DateTime _finishDate;
    /// <summary>
    /// Stored in UTC like StartDate, but without the Savable attribute that StartDate has.
    /// </summary>
    public DateTime FinishDate
    {
        get
        {
            return DateTime.SpecifyKind(_finishDate, DateTimeKind.Utc).ToLocalTime();
        }
        set
        {
            DateTime universalValue = DateTime.SpecifyKind(value.ToUniversalTime(), DateTimeKind.Utc);
            if (_finishDate != universalValue)
            {
                _finishDate = universalValue;
                OnPropertyChanged("FinishDate");   
            }
        }
    }

    [OptionalField]
    private QuestKey _providesKey;
    [Savable]
    public QuestKey ProvidesKey
    {
        get
        {
            return _providesKey;
        }
        private set
        {
            if (_providesKey != value)
            {
                _providesKey = value;
                OnPropertyChanged("ProvidesKey");
            }
        }
    }

    [OptionalField]
    private List<PublicUserModel> _players;
    [Savable]
    public List<PublicUserModel> Players
    {
        get
        {
            return _players;
        }
        // The setter raises PropertyChanged even when the same list is assigned. Editing the list
        // in place raises nothing, so CopyFromParseObject raises the event itself.
        private set
        {
            _players = value;
            OnPropertyChanged("Players");
        }
    }

    [OptionalField]
    private int _playerFloobitGoal;
    [Savable]
    public int PlayerFloobitGoal
    {
        get
        {
            return _playerFloobitGoal;
        }
        set
        {
            if (_playerFloobitGoal != value)
            {
                _playerFloobitGoal = value;
                OnPropertyChanged("PlayerFloobitGoal");
            }
        }
    }

    [OptionalField]
    private QuestStatus _status;
    /// <summary>
    /// Not marked Savable; ComputeStatus derives it from the other fields.
    /// </summary>
    public QuestStatus Status
    {
        get 
        {
            return _status;
        }
        set
        {
            if (_status != value)
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }
    }

    [OptionalField]
    private bool _succeeded;
    public bool Succeeded
    {
        get
        {
            return _succeeded;
        }
        set
        {
            // Succeeded only moves from false to true. A request to set false on a succeeded quest
            // is reported as an error and ignored, so the flag stays true once set.
            if (_succeeded != value)
            {
                if (!value)
                {
                    HMMixpanel.SendError("Someone is setting a previously succeeded quest to False", string.Empty);
                }
                else
                {
                    _succeeded = value;
                    OnPropertyChanged("Succeded");   
                }
            }
        }
    }

    /// <summary>
    /// Checks run in order: the stored Succeeded flag first, then a start still in the future, then
    /// the window up to and including FinishDate, then the time after it. The goal is checked both
    /// during and after the window, so a quest whose players all reach it counts as succeeded
    /// either way. Only Status is set; the Succeeded flag is not changed here.
    /// </summary>
    public void ComputeStatus()
    {
        if (this.Succeeded)
        {
            this.Status = QuestStatus.Succeeded;
        }
        else if (DateTime.Now < this.StartDate)
        {
            // Chosen for any future start, whether it is hours or several days away.
            this.Status = QuestStatus.StartingTomorrow;
        }
        else if (DateTime.Now <= this.FinishDate)
        {
            if (this.QuestGoalMet())
            {
                this.Status = QuestStatus.Succeeded;
            }
            else
            {
                this.Status = QuestStatus.InProgress;
            }
        }
        else if (this.QuestGoalMet())
        {
            this.Status = QuestStatus.Succeeded;
        } 
        else
        {
            this.Status = QuestStatus.Failed;
        }
    }

    private void ConnectToEvents()
    {
        // ReactToChangesInQuestStatus receives every property change of this quest, Status
        // included.
        this.PropertyChanged += QuestController.ReactToChangesInQuestStatus;
    }

    public override void DisconnectFromEvents()
    {
        base.DisconnectFromEvents();
        this.PropertyChanged -= QuestController.ReactToChangesInQuestStatus;
    }

    public override bool Validate()
    {
        return true;
    }

    protected override void ExtraPostDeserialize()
    {
        // Subscribes a quest restored from the save file to QuestController again.
        this.ConnectToEvents();
    }

    public string GetQuestStartCountDown()
    {
        TimeSpan completionCount;

        // A start that has already passed shows as zero instead of a negative span.
        if (DateTime.Now > this.StartDate)
        {
            completionCount = new TimeSpan(0);
        }
        else
        {
            completionCount = this.StartDate - DateTime.Now;
        }
        
        // Days are folded into hours. Example: 1 day, 2 h, 3 min and 4 s gives 26:03:04, and
        // TimeFormat pads minutes and seconds to two digits.
        var hoursWithDaysCompensation = completionCount.Hours + ((completionCount.Days) * 24);
        var timeString = string.Format(TimeFormat, 
            hoursWithDaysCompensation, 
            completionCount.Minutes, 
            completionCount.Seconds);

        return timeString;
    }
    
    public string GetQuestFinishCountDown()
    {
        TimeSpan completionCount;
        
        // Same clamping and format as the start countdown, measured to FinishDate.
        if (DateTime.Now > this.FinishDate)
        {
            completionCount = new TimeSpan(0);
        }
        else
        {
            completionCount = this.FinishDate - DateTime.Now;
        }

        var hoursWithDaysCompensation = completionCount.Hours + ((completionCount.Days) * 24);
        var timeString = string.Format(TimeFormat, 
            hoursWithDaysCompensation, 
            completionCount.Minutes, 
            completionCount.Seconds);
        
        return timeString;
    }

    public bool ShouldBeCurrentQuest()
    {
        // This quest SHOULD be the current quest displayed in the UI if it is:
        //  1. Starting tomorrow or...
        //  2. Currently in progress...
        if (this.Status == QuestStatus.StartingTomorrow || 
            this.Status == QuestStatus.InProgress)
        {
            return true;
        }
        return false;       
    }

    private bool QuestGoalMet()
    {
        // Every player's quest floobits must reach the goal. With no players the loop never runs
        // and the goal counts as met.
        var goalMetOnAllPlayers = true;
        foreach (var player in this.Players)
        {
            if (player.QuestFloobits < this.PlayerFloobitGoal)
            {
                goalMetOnAllPlayers = false;
            }
        }
        return goalMetOnAllPlayers;
    }
    
    private bool IsWithinTimeLimit()
    {
        // The start is inclusive and the finish exclusive here, while ComputeStatus treats the
        // finish moment itself as still in the window.
        return DateTime.Now >= this.StartDate && DateTime.Now < this.FinishDate;
    }
    
    public override void Save()
    {
        // Quests are saved only as part of QuestCollection's single file, so saving or deleting
        // one quest on its own is refused.
        throw new Exception("Don't call this. Use the QuestCollection instead.");
    }

    public override void DeleteSaveFile()
    {
        throw new Exception("Don't call this. Use the QuestCollection instead.");
    }

    public override void SaveToParse()
    {
        ParseQuestObject parseObject;
        // An existing id gives a reference to the stored record, which is then updated; otherwise
        // a new Quests record is created.
        if (this.ParseObjectId != null)
        {
            parseObject = ParseObject.CreateWithoutData<ParseQuestObject>(this.ParseObjectId);
        }
        else
        {
            parseObject = ParseObject.Create<ParseQuestObject>();
        }
        
        SaveObjectToParse(parseObject);
    }

    public override void CopyIntoParseObject(ParseObject parseObject)
    {
        var parseQuest = parseObject as ParseQuestObject;

        // Players are written as pointer-only references built from each public user's Parse id.
        List<ParsePublicUser> playerParseObjects = new List<ParsePublicUser>();
        foreach (var user in this.Players)
        {
            playerParseObjects.Add(ParseObject.CreateWithoutData<ParsePublicUser>(user.ParseObjectId));
        }
        parseQuest.Players = playerParseObjects;
        parseQuest.ProvidesKey = this.ProvidesKey;
        // StartDate already returns local time, so it is marked Local and converted to UTC for
        // Parse.
        parseQuest.StartDate = DateTime.SpecifyKind(this.StartDate, DateTimeKind.Local).ToUniversalTime();
        parseQuest.FinishDate = DateTime.SpecifyKind(this.FinishDate, DateTimeKind.Local).ToUniversalTime();
        parseQuest.Active = this.Active;
        parseQuest.Succeeded = this.Succeeded;
        parseQuest.PlayerFloobitGoal = this.PlayerFloobitGoal;
    }
    
    public override void CopyFromParseObject(ParseObject parseObject)
    {
        var parseQuest = parseObject as ParseQuestObject;

        this.ParseObjectId = parseQuest.ObjectId;
        this.ProvidesKey = parseQuest.ProvidesKey;
        // Parse dates are read as UTC and converted to local; the setters then store them again as
        // UTC.
        this.StartDate = DateTime.SpecifyKind(parseQuest.StartDate, DateTimeKind.Utc).ToLocalTime();
        this.FinishDate = DateTime.SpecifyKind(parseQuest.FinishDate, DateTimeKind.Utc).ToLocalTime();
        this.Active = parseQuest.Active;
        // A false value from Parse does not clear a quest that already succeeded locally; the
        // Succeeded setter reports it instead.
        this.Succeeded = parseQuest.Succeeded;
        this.PlayerFloobitGoal = parseQuest.PlayerFloobitGoal;

        bool shouldTriggerPropertyChanged = false;

        // Players
        if (parseQuest.Players == null)
		{
			// When the record has no players array, the local player list is kept unchanged and no
			// removal runs.
			Debug.Log (string.Format ("{0}: ParseQuest.Players was null! :-(", parseQuest.ObjectId));
		}
        else
        {
            // Known players are refreshed in place and unknown ones are added, matched by Parse
            // id.
            foreach (ParsePublicUser player in parseQuest.Players)
            {
                var matchingPlayer = FindPlayerByParseObject(player);
                if (matchingPlayer!=null)
                {
                    matchingPlayer.CopyFromParseObject(player);
                }
                else 
                {
                    Debug.Log("Adding new user to Quest: "+player.ObjectId);
                    this.Players.Add(new PublicUserModel(player));
                    shouldTriggerPropertyChanged = true;
                }
            }

            // Remove Quest Users that are not in the array.
            List<string> playerParseIdsToDelete = new List<string>();
            // Each local player missing from the record's players array is collected by id and
            // removed after the loop.
            foreach (var questUser in this.Players)
            {
                bool found = false;
                foreach (ParseObject parsePlayer in (parseQuest["players"] as IEnumerable))
                {
                    if (parsePlayer.ObjectId==questUser.ParseObjectId)
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    Debug.Log("Removing user from game quest: "+questUser.ParseObjectId);
                    playerParseIdsToDelete.Add(questUser.ParseObjectId);
                }
            }
            if (playerParseIdsToDelete.Count>0)
            {
                this.Players.RemoveAll(player=>playerParseIdsToDelete.Contains(player.ParseObjectId));
                shouldTriggerPropertyChanged = true;
            }
            // Players is raised once for all additions and removals, because the list was changed
            // in place.
            if (shouldTriggerPropertyChanged)
            {
                OnPropertyChanged("Players");
            }
        }

        HasData = true;
    }

    private PublicUserModel FindPlayerByParseObject(ParseObject player)
    {
		// Null entries are skipped; a null Players list returns null, the same result as no match.
		if (Players != null) {
			foreach (var questPlayer in Players) {
				if (questPlayer != null && questPlayer.ParseObjectId == player.ObjectId) {
					return questPlayer;
				}
			}
		}
        return null;
    }

    protected override string ParseClassName
    {
        get
        {
            return "Quests";
        }
    }
}
