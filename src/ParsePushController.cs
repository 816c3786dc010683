using UnityEngine;
using System.Collections.Generic;
using Facebook.MiniJSON;

using Parse;

public class ParsePushController : SA_Singleton<ParsePushController> {
	
	// Use this for initialization
	public void RegisterForPush () {

		// Register for push notifications
		ParsePush.ParsePushNotificationReceived += (sender, args) => {
			onPushNotification(args.Payload as Dictionary<string, object>);
		};
		
		// Update the currently logged in user's channel subscriptions
		ParseInstallation installation = ParseInstallation.CurrentInstallation;
		// Links this device's installation to the logged-in user. With no user, null is stored.
		installation["user"] = ParseUser.CurrentUser;

		installation.SaveAsync().ContinueWith(t => {
			// Save failures are only logged.
			if (t.IsCanceled || t.IsFaulted) {
				Debug.LogWarning(t.Exception);
			}
		});
	}

	void OnApplicationPause (bool pauseStatus) {

		// On resume, this picks up a push that the Android helper stashed while the app was in the
		// background. It uses Android-only classes, so it runs on Android alone.
		if (!pauseStatus && Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass pushHelper = new AndroidJavaClass("com.parse.ParsePushUnityHelper");
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"); 
			string pushString = pushHelper.CallStatic<string>("getStashedPushMessage");

			Debug.Log(pushString);

			// An empty string means nothing was stashed.
			if (pushString != string.Empty) {
				onPushNotification(pushString);
			}
		}
	}
	
	public void onPushNotification (string pushString) {
		Debug.Log(pushString);
		
		Dictionary<string, object> pushDict = Json.Deserialize(pushString) as Dictionary<string, object>;
		
		onPushNotification(pushDict);
	}

	public void onPushNotification (Dictionary<string, object> pushDict) {
		// Only payloads with a "message" key are shown, as a 10-second speech bubble.
		if (pushDict.ContainsKey("message")) {
			string message = pushDict["message"] as string;
			Debug.Log("Receieved push: " + message);

			GenericSpeechBubbleScript dialog = GenericSpeechBubbleScript.CreateDialogInstance(
				DialogController.instance.SpeechBubbleLeftPrefab, 
				message, 
				10.0f, 
				true, 
				true, 
				true, 
				true);

			// FireTime uses Time.time, which is scaled game time.
			dialog.FireTime = Time.time;	// Using global time... so if mucked with might be an issue, assuming other places use this though...
			DialogController.instance.AddExternalDialog(dialog);
		}
	}
}
