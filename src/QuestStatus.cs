/// <summary>
/// State of the current quest as the quest buttons show it. ReadyToStart comes first, so a quest
/// not yet computed is not taken for one in progress.
/// </summary>
public enum QuestStatus
{
	ReadyToStart,
	StartingTomorrow,
	InProgress,
	Succeeded,
	Failed,
	NextWorldCompleted,
	AllQuestsCompleted
}
