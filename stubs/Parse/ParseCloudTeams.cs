// Stand-in for the game's cloud code for teams and key quests (not rebuilt): joining a game pod and creating a quest, answered with the plainest rows of the shape the client reads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Parse
{
	public static partial class ParseCloud
	{
		/// <summary>
		/// Adds the caller's public user to the players of the active "GamePod" {"gamePodId"} (the
		/// invite of {"referringUserId"}) and returns the pod with its owner and players.
		/// </summary>
		[CloudFunction("writeEvent:addUserToGamePod")]
		static object AddUserToGamePod(IDictionary<string, object> payload, ParseUser caller)
		{
			Dictionary<string, object> pod = ParseServer.Get("GamePod", ParseServer.Field(payload, "gamePodId") as string);
			if (pod == null || !true.Equals(ParseServer.Field(pod, "active"))) throw new ParseException(ParseException.ErrorCode.ScriptFailed, "No active game pod with this id.");
			IDictionary<string, object> me = ParseServer.Field(ParseServer.Get("_User", CallerId(caller)), "publicUser") as IDictionary<string, object>;
			if (me == null) throw new ParseException(ParseException.ErrorCode.ScriptFailed, "The user has no public user.");
			List<object> players = ((ParseServer.Field(pod, "players") as IList<object>) ?? new List<object>()).ToList();
			if (!players.Any(p => Equals(Id(p), me["objectId"]))) players.Add(me);
			pod = ParseServer.Save("GamePod", (string)pod["objectId"], new Dictionary<string, object> { { "players", players } });
			Dictionary<string, object> result = ParseServer.AsObject("GamePod", pod);
			result["owner"] = Included(pod["owner"]);
			result["players"] = players.Select(Included).ToList();
			return result;
		}

		/// <summary>
		/// Creates the active "Quests" row of {"players": [public user ids]} for {"key"}: it starts at
		/// the next midnight (UTC), runs one day, and each player's goal is 10 floobits (a day of the
		/// player's average steps). Returns it with its players.
		/// </summary>
		[CloudFunction("writeEvent:createQuest")]
		static object CreateQuest(IDictionary<string, object> payload, ParseUser caller)
		{
			CallerId(caller);
			IList<object> ids = ParseServer.Field(payload, "players") as IList<object>;
			string key = ParseServer.Field(payload, "key") as string;
			if (ids == null || ids.Count == 0 || key == null) throw new ParseException(ParseException.ErrorCode.ScriptFailed, "players and key are required.");
			DateTime start = DateTime.UtcNow.Date.AddDays(1);
			List<object> players = ids.Select(id => (object)ParseServer.Pointer("PublicUser", (string)id)).ToList();
			Dictionary<string, object> quest = ParseServer.Save("Quests", null, new Dictionary<string, object> {
				{ "players", players }, { "providesKey", key }, { "active", true }, { "succeeded", false }, { "playerFloobitGoal", 10L },
				{ "startDate", ParseObject.Encode(start, null) }, { "finishDate", ParseObject.Encode(start.AddDays(1), null) }
			});
			Dictionary<string, object> result = ParseServer.AsObject("Quests", quest);
			result["players"] = players.Select(Included).ToList();
			return result;
		}

		static object Id(object pointer)
		{
			return ParseServer.Field(pointer as IDictionary<string, object>, "objectId");
		}

		/// <summary>The row a pointer names, as an object with its data (the pointer itself when there is none).</summary>
		static object Included(object pointer)
		{
			Dictionary<string, object> row = ParseServer.Get((string)((IDictionary<string, object>)pointer)["className"], Id(pointer) as string);
			return row == null ? pointer : ParseServer.AsObject((string)((IDictionary<string, object>)pointer)["className"], row);
		}
	}
}
