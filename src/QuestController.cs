using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

/// <summary>
/// The player's key quests: the saved collection, the quest the UI shows, starting a new one on the
/// server, and earning its key when it succeeds. The start calls LoadQuests then SetupRefresh, so
/// the current quest is known after a restart and follows Parse once logged in.
/// </summary>
public static class QuestController
{
	/// <summary>
	/// The quest starting tomorrow or in progress, or one that just ended until the next refresh;
	/// null when there is none.
	/// </summary>
	public static QuestModel CurrentQuest { get; set; }
	public static QuestCollection AllQuests { get; private set; }

	public static void LoadQuests()
	{
		AllQuests = QuestCollection.LoadQuests();
	}

	/// <summary>
	/// Must run before the Parse login completes: the first search starts on that event.
	/// </summary>
	public static void SetupRefresh()
	{
		AllQuests.SetupRefresh();
	}

	/// <summary>
	/// Asks the server to create a quest for these players that provides key; the callback gets
	/// the new quest object.
	/// </summary>
	public static void InitiateQuest(List<PublicUserModel> players, QuestKey key, ParseCloudController.CloudCallback<ParseQuestObject> callback)
	{
		Dictionary<string, object> payload = new Dictionary<string, object> {
			{ "players", players.Select(player => (object)player.ParseObjectId).ToList() },
			{ "key", key.ToString() }
		};
		ParseCloudController.CallParseWriteController<ParseQuestObject>("createQuest", payload, callback);
	}

	/// <summary>
	/// AllQuestsCompleted once every key is earned; else the current quest's own status; else
	/// NextWorldCompleted when the key for the next locked gate is already earned (nothing to start
	/// until the player passes it); else ReadyToStart.
	/// </summary>
	public static QuestStatus DetermineQuestStatus()
	{
		JourneyModel journey = JourneyController.CurrentJourney;
		if (journey != null && journey.KeysEarned.Count == Enum.GetValues(typeof(QuestKey)).Length)
		{
			return QuestStatus.AllQuestsCompleted;
		}
		if (CurrentQuest != null)
		{
			CurrentQuest.ComputeStatus();
			return CurrentQuest.Status;
		}
		if (journey != null)
		{
			for (World world = World.IceWorld; world <= World.AlienCity; world++)
			{
				if (!journey.HasUnlocked(world))
				{
					return journey.HasKeysFor(world) ? QuestStatus.NextWorldCompleted : QuestStatus.ReadyToStart;
				}
			}
		}
		return QuestStatus.ReadyToStart;
	}

	/// <summary>
	/// Recomputes every quest and makes the one starting tomorrow or in progress current.
	/// </summary>
	public static void AnalyzeQuestStatuses(QuestCollection quests)
	{
		foreach (QuestModel quest in quests.Quests)
		{
			quest.ComputeStatus();
		}
		CurrentQuest = quests.Quests.Find(quest => quest.ShouldBeCurrentQuest());
	}

	/// <summary>
	/// Listens to every quest: a quest turning Succeeded earns its key, and the journey update that
	/// follows uses it on the gate the monster waits at.
	/// </summary>
	public static void ReactToChangesInQuestStatus(object sender, PropertyChangedEventArgs e)
	{
		QuestModel quest = sender as QuestModel;
		if (e.PropertyName == "Status" && quest.Status == QuestStatus.Succeeded)
		{
			JourneyController.EarnKey(quest.ProvidesKey);
			JourneyController.UpdateJourney();
		}
	}
}
