/*
 * Typed properties over a quest row. Players, Active, Succeeded and PlayerFloobitGoal fall back to
 * null, false or 0 when their key is absent. ProvidesKey, StartDate and FinishDate have no
 * fallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parse;

/// <summary>
/// A key quest on Parse. The key is stored by name and the dates in UTC.
/// </summary>
[ParseClassName("Quests")]
public class ParseQuestObject : ParseObject
{
	public List<ParsePublicUser> Players
	{
		// Each read builds a new list, so changing the result does not change the row until
		// Players is set.
		get { return ContainsKey("players") ? (this["players"] as IEnumerable).Cast<ParsePublicUser>().ToList() : null; }
		set { this["players"] = value; }
	}

	public QuestKey ProvidesKey
	{
		// The key is parsed by name ignoring case, so a stored "iceworld" reads as
		// QuestKey.IceWorld.
		get { return (QuestKey)Enum.Parse(typeof(QuestKey), this["providesKey"] as string, true); }
		set { this["providesKey"] = value.ToString(); }
	}

	public DateTime StartDate
	{
		get { return Get<DateTime>("startDate"); }
		set { this["startDate"] = value; }
	}

	public DateTime FinishDate
	{
		get { return Get<DateTime>("finishDate"); }
		set { this["finishDate"] = value; }
	}

	public bool Active
	{
		get { return ContainsKey("active") && Get<bool>("active"); }
		set { this["active"] = value; }
	}

	public bool Succeeded
	{
		get { return ContainsKey("succeeded") && Get<bool>("succeeded"); }
		set { this["succeeded"] = value; }
	}

	public int PlayerFloobitGoal
	{
		get { return ContainsKey("playerFloobitGoal") ? Get<int>("playerFloobitGoal") : 0; }
		set { this["playerFloobitGoal"] = value; }
	}
}
