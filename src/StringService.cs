using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The game's display strings by key, and string helpers.
/// </summary>
public static class StringService
{
	#region Keys
	public static string EvolutionComplete = "evolution_complete";
	public static string AppleDeny = "apple_deny";
	public static string AppleRecieve = "apple_receive";
	#endregion

	public static string Invite = "Invite";

	private static readonly Dictionary<string, string> strings = new Dictionary<string, string> {
		{ "challenge_complete", "Challenge complete!" },
		{ "evolution_complete", "I evolved!" },
		{ "apple_deny", "No thanks, I'm full." },
		{ "apple_receive", "Yum, an apple!" },
	};

	/// <summary>
	/// An unknown key is returned as it is, so a missing string shows its key instead of nothing.
	/// </summary>
	public static string GetStringForKey(string key)
	{
		string value;
		return strings.TryGetValue(key, out value) ? value : key;
	}

	/// <summary>
	/// Lower-case hex MD5 of the UTF-8 input.
	/// </summary>
	public static string Md5Sum(string input)
	{
		byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
		StringBuilder builder = new StringBuilder();
		foreach (byte b in hash)
		{
			builder.Append(b.ToString("x2"));
		}
		return builder.ToString();
	}
}
