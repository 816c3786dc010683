/*
 * Configures Mixpanel analytics when its component wakes. It picks the token by build type,
 * registers super properties, records install and open events and profile fields, and hooks reward
 * collection from the bubble system. Start reports the app open to Parse analytics. Each focus
 * change, gained or lost, sends an activated_app event. SendError is a static entry point that
 * tags an error with the name of the method that called it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class HMMixpanel : MonoBehaviour
{

	#region IDENTIFIER

	private const string devToken = "YOUR_MIXPANEL_DEV_TOKEN";
	private const string prodToken = "YOUR_MIXPANEL_PROD_TOKEN";

	#endregion

	void Awake()
	{
        if (UnityEngine.Debug.isDebugBuild)
        {
            Mixpanel.Token = devToken;
        }
        else
        {
            Mixpanel.Token = prodToken;
        }

        // Super properties are attached by Mixpanel to every event sent afterwards, so they are
        // registered before any event below is sent.
        Mixpanel.SuperProperties.Add( @"platform", Application.platform.ToString() );
        Mixpanel.SuperProperties.Add( @"quality", QualitySettings.names[QualitySettings.GetQualityLevel()] );
        Mixpanel.SuperProperties.Add( @"fullscreen", Screen.fullScreen );
        Mixpanel.SuperProperties.Add( @"resolution", Screen.width + @"x" + Screen.height );
        Mixpanel.SuperProperties.Add( @"version", CurrentBundleVersion.version );

		// app_install is sent only while PlayerPrefs has no mixpanel_distinct_id key.
		if (!PlayerPrefs.HasKey(@"mixpanel_distinct_id"))
		{
			Mixpanel.SendEvent(@"app_install");
		}

        GlobalDispatcher.ui.bubbleSystem.doMonsterReward += SendRewardMessage;

		var currentDate = System.DateTime.UtcNow;
        // $set_once fills $create and first_version only if the profile lacks them, while the $set
        // below overwrites platform and version on every launch.
        Mixpanel.SendProfile( @"$set_once", new Dictionary<string, object>() {
            { @"$create", currentDate.ToString(@"s") },
            { @"first_version", CurrentBundleVersion.version }
        } );
		Mixpanel.SendProfile( @"$set", new Dictionary<string, object>() {
			{ @"platform", Application.platform.ToString() },
			{ @"version", CurrentBundleVersion.version }
		} );

		Mixpanel.SendEvent( @"app_open" );
    }

    void Start()
    {
		SendAppOpenedAnalytics();
    }

    public void SendRewardMessage(string message, int coins, int apples)
    {
        Mixpanel.SendEvent(@"reward_collected", new Dictionary<string, object>() { 
            { "message", message }, 
            { "coins", coins }
        });
    }

    public static void SendError(string error, string errorMessage = @"")
    {
        var trace = new StackTrace();
        string methodName = "None";
        if (trace != null) {
            // Frame 1 is the method that called SendError, because frame 0 is SendError itself.
            var frame = trace.GetFrame(1);
            methodName = frame.GetMethod().Name;
        }
		Mixpanel.SendEvent(@"error", new Dictionary<string, object>() {
            { @"error-type", error }, 
            { @"message", errorMessage }, 
            { @"method", methodName }
		});
    }

	void OnApplicationFocus(bool didFocus)
	{
		SendAppFocusAnalytics(didFocus);
	}

	void SendAppFocusAnalytics(bool focusStatus)
	{
        Mixpanel.SendEvent(@"activated_app");
	}

	void SendAppOpenedAnalytics()
	{
		Parse.ParseAnalytics.TrackAppOpenedAsync();
	}
}
