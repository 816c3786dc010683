using System.Collections;
using Parse;

/// <summary>
/// A team on Parse: "podName", "owner", "players" (public users) and "active".
/// </summary>
[ParseClassName("GamePod")]
public class ParseGamePodObject : ParseObject
{
	/// <summary>
	/// Whether the current user's public model is among the pod's players.
	/// </summary>
	public bool HasMeAsAPlayer()
	{
		string myId = UserModel.CurrentUser.PublicModel.ParseObjectId;
		if (myId == null || !ContainsKey("players"))
		{
			return false;
		}
		foreach (ParseObject player in (this["players"] as IEnumerable))
		{
			if (player.ObjectId == myId)
			{
				return true;
			}
		}
		return false;
	}
}
