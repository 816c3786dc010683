/*
 * Calls Java methods on the current Android activity. Each static method queues a closure through
 * ParseProcessQueue.QueueOnMainThread. The closure fetches UnityPlayer's currentActivity and
 * invokes a method on it by name with the given arguments. Path-based messages go through
 * SendWearMessage, and SendMonsterMessage and AwardCoins only choose the path and format the
 * payload.
 */
using UnityEngine;

public class WearMessageHelper : MonoBehaviour {

    void Start()
    {
    }

    public static void SendWearMessage(string path, string message)
    {
		ParseProcessQueue.QueueOnMainThread(() => {

			// AndroidJavaClass works only on Android, and the activity must define each method
			// called here, or the call throws at run time.
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			activity.Call("SendMessageFromUnity", path, message);

		});
    }

	public static void SendMonsterMessage(string message)
	{
		SendWearMessage("/monster_message", message);
	}

	public static void StartWearableApp()
	{
		ParseProcessQueue.QueueOnMainThread(() => {
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			activity.Call("StartWearableApp");
		});
	}

	public static void SyncApples(int newAppleCount)
	{
		ParseProcessQueue.QueueOnMainThread(() => {
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			activity.Call("SyncApples", newAppleCount);
		});
	}

	public static void SyncCoins(int newCoins)
	{
		ParseProcessQueue.QueueOnMainThread(() => {
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			activity.Call("SyncCoins", newCoins);
		});
	}

	public static void SyncItems(string wornItemsString)
	{
		ParseProcessQueue.QueueOnMainThread(() => {
			AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
			activity.Call("SyncItems", wornItemsString);
		});
	}

	public static void AwardCoins(int coins)
	{
        // Coins are sent as decimal text, so 25 goes out as the string 25 on the coin reward path.
        SendWearMessage("/coin_reward", coins.ToString());
	}
}
