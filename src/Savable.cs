using System;

using UnityEngine;

using Parse;

/// <summary>
/// ParseKey names the Parse field and PlayerPrefKey the PlayerPrefs key; either may be left null.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class Savable : Attribute
{
	// Used for property serialization on Parse
	public string ParseKey;

	// Used for simple data serialization to PlayerPrefs
	public string PlayerPrefKey;

	public Savable()
	{
	}

	public Savable(string parseKey)
	{
		ParseKey = parseKey;
	}

	public Savable(string parseKey, string playerPrefKey)
	{
		ParseKey = parseKey;
		PlayerPrefKey = playerPrefKey;
	}

	public string GetPlayerPrefKey()
	{
		return PlayerPrefKey;
	}

	public string GetParseKey()
	{
		return ParseKey;
	}
}
