/// <summary>
/// Where JourneyController puts new steps: nowhere, the journey's total or the current quest.
/// </summary>
public enum StepTarget
{
	None,
	TotalSteps,
	CurrentQuestSteps
}
