using System;
using Parse;
using UnityEngine;

public class ParseExtraInitialization : ParseInitializeBehaviour
{
	// dev application id 
	public static string devApplicationID = "YOUR_DEV_APPLICATION_ID";
	public static string devDotnetKey = "YOUR_DEV_DOTNET_KEY";
	public static string devClientKey = "YOUR_DEV_CLIENT_KEY";

	// prod application id 
	public static string prodApplicationID = "YOUR_PROD_APPLICATION_ID";
	public static string prodDotnetKey = "YOUR_PROD_DOTNET_KEY";
	public static string prodClientKey = "YOUR_PROD_CLIENT_KEY";

	public const string QueryHadNoResults = "No results matched the query.";

	public override void Awake ()
	{
		// Set first, before any Parse type is touched or base.Awake initializes the SDK.
		Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

		// Init Parse subclasses before anything else or things will break in Parse SDK
		ParseObject.RegisterSubclass<ParseGamePodObject>();
		ParseObject.RegisterSubclass<ParseJourneyObject>();
		ParseObject.RegisterSubclass<ParseMonsterAsset>();
		ParseObject.RegisterSubclass<ParseMonsterObject>();
		ParseObject.RegisterSubclass<ParseProxyObject>();
		ParseObject.RegisterSubclass<ParsePublicUser>();
		ParseObject.RegisterSubclass<ParseQuestObject>();
		ParseObject.RegisterSubclass<ParseUserDailyStepCounts>();
		ParseObject.RegisterSubclass<ParseUserObject>();

		// Adjust Parse settings based on prod or dev environment
		if (UnityEngine.Debug.isDebugBuild) {
			applicationID = devApplicationID;
			dotnetKey = devDotnetKey;
		} else {
			applicationID = prodApplicationID;
			dotnetKey = prodDotnetKey;
		}

		// Parse Serializing
		ParseSerializeObject.Load ();
		
		// Initialize Parse
		base.Awake ();

		// Every launch starts logged out: any user restored by initialization is dropped.
		ParseUser.LogOut ();	// Flush cached user
	}

	/// <summary>
	/// Writes the serialization cache back when this object is destroyed.
	/// </summary>
	public void OnDestroy() {
		// Cleanup Parse Serializing if needed
		ParseSerializeObject.Save ();
	}
}
