using UnityEngine;
using Prime31.StateKit;

/// <summary>
/// First state of the app: sets the controllers going in the order their asserts need, then signs
/// in anonymously. Once the Parse login completes the app moves on to LoggedInState.
/// </summary>
public class LoggingInState : SKState<MonoBehaviour>
{
	public override void begin()
	{
		LoginController.Initialize();
		NetworkMonitor.Initialize();
		TrackingServiceController.instance.Initialize();
		// These listen for OnUserReady, so they come before the user is loaded.
		SA_Singleton<StepCalculator>.instance.Initialize();
		JourneyController.Initialize();

		LoginController.InitializeAppUser();
		MonsterController.Initialize();
		MonsterController.InitializeUsersMonster();
		JourneyController.InitializeJourneyModel();
		GamePodController.Initialize();
		QuestController.LoadQuests();
		QuestController.SetupRefresh();

		// The same call the login button makes; it waits for the network if it has to.
		LoginController.AnonymousParseLogin();
	}

	public override void reason()
	{
		if (LoginController.LoggedInToParse)
		{
			_machine.changeState<LoggedInState>();
		}
	}

	public override void update(float deltaTime)
	{
	}
}
