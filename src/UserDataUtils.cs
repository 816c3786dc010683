/*
 * Wipes user data in four separate ways: the current user's Parse account, the files in the
 * persistent data folder, all PlayerPrefs and the asset bundle cache.
 */
using System.Threading.Tasks;
using Parse;
using System.IO;
using UnityEngine;

public static class UserDataUtils
{
	public static Task DeleteParseUser()
	{
		// The returned task completes with true only when both the lookup and the delete succeed;
		// a failed or cancelled step completes it with false.
		TaskCompletionSource<bool> deleteUserOperation = new TaskCompletionSource<bool>();

		if (UserModel.CurrentUser.ParseObjectId != null)
		{
			Debug.Log(string.Format("Attempting to delete parse User with ObjectId {0}", UserModel.CurrentUser.ParseObjectId));
			var query = new ParseQuery<ParseUser>().WhereEqualTo("objectId", UserModel.CurrentUser.ParseObjectId);
			
			// The delete is chained inside the lookup's continuation, so it runs only after
			// FirstAsync has found a user.
			query.FirstAsync().ContinueWith(t => {
				if (t.IsFaulted || t.IsCanceled) {
					Debug.LogWarning("Failed to find Parse user with object id: " + UserModel.CurrentUser.ParseObjectId);
					deleteUserOperation.SetResult(false);
				} else {
					ParseUser user = t.Result;
					user.DeleteAsync().ContinueWith(deleteTaskResults => {
						
						if (deleteTaskResults.IsFaulted || deleteTaskResults.IsCanceled) {
							Debug.LogWarning("User delete failed.");
							deleteUserOperation.SetResult(false);
						} else {
							Debug.LogWarning(string.Format("Parse user {0} deleted!", UserModel.CurrentUser.ParseObjectId));
							deleteUserOperation.SetResult(true);
						}
					});
				}
			});

			
		}
		else
		{
			Debug.LogWarning("Could not find Parse ObjectId in serialized data files. Run the game and then try doing this again.");
			deleteUserOperation.SetResult(false);
		}

		return deleteUserOperation.Task;
	}
	
	public static void DeleteGameSaveFiles()
	{
		string saveFolderPath = Application.persistentDataPath + Path.DirectorySeparatorChar;
		// Only files directly inside the folder are deleted; subfolders and their contents are
		// left in place.
		string[] fileNames = Directory.GetFiles(saveFolderPath, "*");
		
		foreach (string currentPath in fileNames)
		{
			Debug.LogWarning(string.Format("Deleting file: {0}", currentPath));
			File.Delete(currentPath);
		}
	}

	public static void ClearPlayerPrefs()
	{
		PlayerPrefs.DeleteAll();
		Debug.LogWarning("All PlayerPrefs cleared.");
	}

	public static void ClearAssetCache()
	{
		Caching.CleanCache();
		Debug.LogWarning("Cache cleared.");
	}
}
