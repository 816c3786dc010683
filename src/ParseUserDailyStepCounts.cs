using Parse;

/// <summary>
/// A player's step total for one day on Parse.
/// </summary>
[ParseClassName("UserDailyStepCounts")]
public class ParseUserDailyStepCounts : ParseObject
{
}
