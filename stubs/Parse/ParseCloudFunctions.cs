// Stand-in for the Parse SDK's cloud code side (the game's own cloud functions, not rebuilt): each function the client calls answers with the plainest result of the shape the client reads, computed from the call.
using System.Collections.Generic;
using System.Linq;

namespace Parse
{
	/// <summary>
	/// The cloud functions, one [CloudFunction] method each; add new ones here (or in another partial
	/// file of this folder). They read and write rows through ParseServer (stored form).
	/// </summary>
	public static partial class ParseCloud
	{
		/// <summary>
		/// Sets the caller's active monster's "equippedAssets" to pointers to the "MonsterAssets" rows
		/// {"monsterAssetIds": [ids]} names, and returns that monster.
		/// </summary>
		[CloudFunction("writeEvent:replaceEquippedAssets")]
		static object ReplaceEquippedAssets(IDictionary<string, object> payload, ParseUser caller)
		{
			IList<object> ids = ParseServer.Field(payload, "monsterAssetIds") as IList<object>;
			if (ids == null) throw new ParseException(ParseException.ErrorCode.ScriptFailed, "monsterAssetIds is required.");
			Dictionary<string, object> monster = ActiveMonster(caller);
			List<object> assets = ids.Select(id => (object)ParseServer.Pointer("MonsterAssets", (string)id)).ToList();
			return ParseServer.AsObject("Monsters", ParseServer.Save("Monsters", (string)monster["objectId"], new Dictionary<string, object> { { "equippedAssets", assets } }));
		}

		/// <summary>The caller's "Monsters" row with "active" true (the user's current monster).</summary>
		static Dictionary<string, object> ActiveMonster(ParseUser caller)
		{
			Dictionary<string, object> monster = ParseServer.Find(new ServerQuery("Monsters")
				.Equal("user", ParseServer.Pointer("_User", CallerId(caller))).Equal("active", true), 1).FirstOrDefault();
			if (monster == null) throw new ParseException(ParseException.ErrorCode.ScriptFailed, "The user has no active monster.");
			return monster;
		}

		/// <summary>The signed-in caller's objectId; without one the call fails as with no session.</summary>
		static string CallerId(ParseUser caller)
		{
			if (caller == null || caller.ObjectId == null) throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "invalid session token");
			return caller.ObjectId;
		}
	}
}
