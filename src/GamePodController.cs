using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Parse;
using UnityEngine;

/// <summary>
/// Keeps the current user's team (game pod): loads it from disk or finds it on Parse after login,
/// founds a new one when the user has none, and handles invites into other pods.
/// </summary>
public static class GamePodController
{
	public const int MaxPodSize = 4;

	private const string InviteMonsterNameKey = "PodInviteMonsterName";
	private const string InviteGamePodIdKey = "PodInviteGamePodId";
	private const string InviteReferringUserIdKey = "PodInviteReferringUserId";

	public static event Action GamePodReady = delegate {};
	public static event Action GamePodDeactivated = delegate {};

	/// <summary>
	/// Null while the user has no pod.
	/// </summary>
	public static GamePodModel CurrentGamePod { get; private set; }

	/// <summary>
	/// Needs the current user. A pod saved on disk is used at once and refreshed from Parse after
	/// login; without one, Parse is searched after login.
	/// </summary>
	public static void Initialize()
	{
		GamePodModel savedPod = ObjectSerializer.Load<GamePodModel>(GamePodModel.DefaultSerializationFileName);
		if (savedPod != null)
		{
			SetCurrentGamePod(savedPod);
			savedPod.ImportDataFromParse();
		}
		else
		{
			LoginController.OnParseLoginComplete += SearchForGamePodOnParse;
		}
		LoginController.OnParseLoginComplete += AskStoredInvite;
	}

	private static void SetCurrentGamePod(GamePodModel pod)
	{
		if (CurrentGamePod != null)
		{
			CurrentGamePod.DisconnectFromEvents();
		}
		CurrentGamePod = pod;
		pod.SetupAutoSaving();
		pod.SetupAutoSavingToParse();
		GamePodReady();
	}

	/// <summary>
	/// Looks for an active pod that has the current user as a player, and founds a new one when
	/// there is none. The search needs the user's public model on Parse, so it waits for that.
	/// </summary>
	public static void SearchForGamePodOnParse()
	{
		LoginController.OnParseLoginComplete -= SearchForGamePodOnParse;

		if (!OnParse(UserModel.CurrentUser.PublicModel, SearchForGamePodOnParse))
		{
			Debug.Log("Public user not on Parse yet, searching for a game pod once it is.");
			return;
		}

		new GamePodModel(false).SearchForParseData().ContinueWith(t => {
			ParseProcessQueue.QueueOnMainThread(() => {
				if (t.IsFaulted || t.IsCanceled)
				{
					Debug.Log("No game pod found on Parse, founding a new one.");
					DeactivateCurrentGamePod();
					GamePodModel newPod = new GamePodModel();
					SetCurrentGamePod(newPod);
					newPod.Save();
					newPod.SaveToParse();
				}
				else
				{
					GamePodModel foundPod = new GamePodModel(false);
					foundPod.CopyFromParseObject(t.Result);
					foundPod.Save();
					SetCurrentGamePod(foundPod);
				}
			});
		});
	}

	/// <summary>
	/// True when the model is on Parse; otherwise false, and then runs once it is.
	/// </summary>
	private static bool OnParse(BaseModel model, Action then)
	{
		if (model.ParseObjectId != null)
		{
			return true;
		}
		PropertyChangedEventHandler retry = null;
		retry = (sender, e) => {
			if (e.PropertyName == "ParseObjectId")
			{
				model.PropertyChanged -= retry;
				then();
			}
		};
		model.PropertyChanged += retry;
		return false;
	}

	/// <summary>
	/// True when the user's own pod is on Parse; otherwise false, and then runs once it is (once the
	/// pod is found or founded, and its first save is done).
	/// </summary>
	private static bool GamePodOnParse(Action then)
	{
		if (CurrentGamePod != null)
		{
			return OnParse(CurrentGamePod, then);
		}
		Action retry = null;
		retry = () => {
			GamePodReady -= retry;
			then();
		};
		GamePodReady += retry;
		return false;
	}

	private static void DeactivateCurrentGamePod()
	{
		if (CurrentGamePod != null)
		{
			CurrentGamePod.DisconnectFromEvents();
			CurrentGamePod = null;
			GamePodDeactivated();
		}
	}

	public static bool CanInvitePodMates()
	{
		return CurrentGamePod != null && CurrentGamePod.ParseObjectId != null && CurrentGamePod.Players.Count < MaxPodSize;
	}

	/// <summary>
	/// Sends the invite text as a Branch link that carries the user's and the pod's ids.
	/// </summary>
	public static void InviteToGamePod(string invitee)
	{
		LoginController.SendBranchInvite(invitee);
	}

	public static void RenameGamePod(GamePodModel pod, string newName)
	{
		pod.PodName = newName;
		pod.Save();
		pod.SaveToParse();
	}

	/// <summary>
	/// An app opened from an invite link carries the inviting user and pod in its Branch parameters.
	/// </summary>
	public static void CheckReferralFromBranch()
	{
		Dictionary<string, object> parameters = Branch.getLatestReferringParams();
		if (parameters != null && parameters.ContainsKey("referral") && parameters.ContainsKey("pod"))
		{
			string monsterName = parameters.ContainsKey("name") ? parameters["name"] as string : string.Empty;
			AskToAddUserToPod(monsterName, parameters["pod"] as string, parameters["referral"] as string);
		}
	}

	/// <summary>
	/// Stores the invite, so it is asked as soon as the user is signed in, on this launch or the next.
	/// </summary>
	public static void AskToAddUserToPod(string monsterName, string gamePodId, string referringUserId)
	{
		PlayerPrefs.SetString(InviteMonsterNameKey, monsterName);
		PlayerPrefs.SetString(InviteGamePodIdKey, gamePodId);
		PlayerPrefs.SetString(InviteReferringUserIdKey, referringUserId);
		if (LoginController.LoggedInToParse)
		{
			AskStoredInvite();
		}
	}

	/// <summary>
	/// Joining needs the user's public model on Parse, and closes the user's own pod, which must be
	/// on Parse to be closed there, so the invite waits for both.
	/// </summary>
	private static void AskStoredInvite()
	{
		if (!PlayerPrefs.HasKey(InviteGamePodIdKey))
		{
			return;
		}
		if (!OnParse(UserModel.CurrentUser.PublicModel, AskStoredInvite) || !GamePodOnParse(AskStoredInvite))
		{
			return;
		}
		string monsterName = PlayerPrefs.GetString(InviteMonsterNameKey);
		string gamePodId = PlayerPrefs.GetString(InviteGamePodIdKey);
		string referringUserId = PlayerPrefs.GetString(InviteReferringUserIdKey);
		PlayerPrefs.DeleteKey(InviteMonsterNameKey);
		PlayerPrefs.DeleteKey(InviteGamePodIdKey);
		PlayerPrefs.DeleteKey(InviteReferringUserIdKey);

		if (CurrentGamePod != null && CurrentGamePod.ParseObjectId == gamePodId)
		{
			return;
		}
		GenericExpandingYesNoModal.CreateDialogInstance("Team invite", monsterName + " invited you to their team. Join?", "Yes", "No", (join) => {
			if (join)
			{
				JoinGamePod(gamePodId, referringUserId);
			}
		}).ShowDialog();
	}

	/// <summary>
	/// Only a pod's owner writes it, so joining goes through the server, which adds the user to
	/// the pod's players. A pod the user founded alone is closed.
	/// </summary>
	private static void JoinGamePod(string gamePodId, string referringUserId)
	{
		Dictionary<string, object> payload = new Dictionary<string, object>();
		payload.Add("gamePodId", gamePodId);
		payload.Add("referringUserId", referringUserId);
		ParseCloudController.CallParseWriteController<ParseGamePodObject>("addUserToGamePod", payload, (Task<ParseGamePodObject> t) => {
			if (t.IsFaulted || t.IsCanceled)
			{
				Debug.LogWarning("Joining game pod " + gamePodId + " failed.");
				return;
			}
			if (CurrentGamePod != null && CurrentGamePod.AmITheOwner() && CurrentGamePod.Players.Count == 1)
			{
				CurrentGamePod.Active = false;
				CurrentGamePod.SaveToParse();
			}
			GamePodModel joinedPod = new GamePodModel(false);
			joinedPod.CopyFromParseObject(t.Result);
			joinedPod.Save();
			SetCurrentGamePod(joinedPod);
		});
	}
}
