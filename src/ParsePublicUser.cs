/*
 * Typed properties over a player's public row. Each getter returns null, 0 or 0f while its key is
 * absent, so a row not yet filled in reads as empty progress. DeviceCreatedAt and DeviceUpdatedAt
 * can only be written.
 */
using System;
using Parse;

/// <summary>
/// The part of a player's progress that team mates can read.
/// </summary>
[ParseClassName("PublicUser")]
public class ParsePublicUser : ParseObject
{
	public string MonsterName
	{
		// The as cast yields null, not an exception, if the stored value is not a string.
		get { return ContainsKey("monsterName") ? this["monsterName"] as string : null; }
		set { this["monsterName"] = value; }
	}

	public float Floobits
	{
		// Checking ContainsKey first returns 0f for a missing key instead of letting Get throw.
		get { return ContainsKey("floobits") ? Get<float>("floobits") : 0f; }
		set { this["floobits"] = value; }
	}

	public float QuestFloobits
	{
		get { return ContainsKey("questFloobits") ? Get<float>("questFloobits") : 0f; }
		set { this["questFloobits"] = value; }
	}

	public int CurrentWorld
	{
		get { return ContainsKey("currentWorld") ? Get<int>("currentWorld") : 0; }
		set { this["currentWorld"] = value; }
	}

	public float PercentageOfDailyGoal
	{
		get { return ContainsKey("percentageOfDailyGoal") ? Get<float>("percentageOfDailyGoal") : 0f; }
		set { this["percentageOfDailyGoal"] = value; }
	}

	public float PercentageToNextWorld
	{
		get { return ContainsKey("percentageToNextWorld") ? Get<float>("percentageToNextWorld") : 0f; }
		set { this["percentageToNextWorld"] = value; }
	}

	public DateTime DeviceCreatedAt
	{
		set { this["deviceCreatedAt"] = value; }
	}

	public DateTime DeviceUpdatedAt
	{
		set { this["deviceUpdatedAt"] = value; }
	}
}
