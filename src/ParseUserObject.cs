using System;
using Parse;
using UnityEngine;

/// <summary>
/// The signed-in player's Parse account. Its row points to the player's current monster.
/// </summary>
[ParseClassName("_User")]
public class ParseUserObject : ParseUser
{
	/// <summary>
	/// Set once an account has been signed up on this device, until the user is fetched.
	/// </summary>
	public static bool IsNewUser { get; set; }

	public static ParseUserObject GetMyUser()
	{
		return ParseUser.CurrentUser as ParseUserObject;
	}

	/// <summary>
	/// Called once the signed-in user is available after a login.
	/// </summary>
	public static void OnUserFetch()
	{
		Debug.Log(string.Format("Parse user fetched: {0} (new: {1})", GetMyUser().ObjectId, IsNewUser));
		IsNewUser = false;
	}

	public int LoginCount
	{
		get { return ContainsKey("loginCount") ? Get<int>("loginCount") : 0; }
	}

	public ParseMonsterObject CurrentMonster
	{
		get { return ContainsKey("currentMonster") ? this["currentMonster"] as ParseMonsterObject : null; }
	}
}
