using System;

/// <summary>
/// The UI's event hub: buttons and screens call an On* method and whoever cares listens to the
/// matching event. Each On* method raises its event with this as the sender.
/// </summary>
public class UIEvents : SA_Singleton<UIEvents>
{
	#region Main screen buttons
	public event EventHandler MapButtonClicked;
	public event EventHandler MonsterButtonClicked;
	public event EventHandler StepTrackerButtonClicked;
	public event EventHandler TrackerMenuDismissClicked;
	public event EventHandler MonstieClicked;

	/// <summary>
	/// The scene's map, monster and step meter buttons call these from their onClick.
	/// </summary>
	public void OnMapButtonClicked() { Raise(MapButtonClicked); }
	public void OnMonsterButtonClicked() { Raise(MonsterButtonClicked); }
	public void OnStepTrackerButtonClicked() { Raise(StepTrackerButtonClicked); }
	public void OnTrackerMenuDismissClicked() { Raise(TrackerMenuDismissClicked); }
	public void OnMonstieClicked() { Raise(MonstieClicked); }
	#endregion

	#region Tracking services
	public event EventHandler HealthKitPrompt;
	/// <summary>
	/// TrackingServiceController listens here and registers the named service.
	/// </summary>
	public event EventHandler<DataTrackingArgs> DataTrackingButtonClicked;

	public void OnHealthKitPromptClicked() { Raise(HealthKitPrompt); }

	public void OnDataTrackingButtonClicked(DataTrackingArgs args)
	{
		if (DataTrackingButtonClicked != null)
		{
			DataTrackingButtonClicked(this, args);
		}
	}
	#endregion

	#region Dialogs and menus
	public event EventHandler GenericExpandingDialogButtonClicked;
	public event EventHandler MainMenuHidden;
	public event EventHandler MainMenuShown;

	public void OnGenericExpandingDialogButtonClicked() { Raise(GenericExpandingDialogButtonClicked); }
	public void OnMainMenuHidden() { Raise(MainMenuHidden); }
	public void OnMainMenuShown() { Raise(MainMenuShown); }
	#endregion

	#region Mini-games
	public event EventHandler LaunchAppleMiniGame;
	public event EventHandler ShowEndAppleGameTutorialButton;
	public event EventHandler AppleButtonDisabled;
	public event EventHandler AppleButtonEnabled;
	public event EventHandler QuitMiniGame;

	/// <summary>
	/// The apple button and the apple tutorial's end button call these from the scene.
	/// </summary>
	public void OnLaunchAppleMiniGame() { Raise(LaunchAppleMiniGame); }
	public void OnShowEndAppleGameTutorialButton() { Raise(ShowEndAppleGameTutorialButton); }
	public void OnAppleButtonDisabled() { Raise(AppleButtonDisabled); }
	public void OnAppleButtonEnabled() { Raise(AppleButtonEnabled); }
	public void OnQuitMiniGame() { Raise(QuitMiniGame); }
	#endregion

	#region Tutorial
	public event EventHandler TutorialStarted;
	public event EventHandler TutorialFinished;
	public event EventHandler UserLockedIntoMapTutorial;
	public event EventHandler UserReleasedFromMapTutorial;

	public void OnTutorialStarted() { Raise(TutorialStarted); }
	public void OnTutorialFinished() { Raise(TutorialFinished); }
	public void OnUserLockedIntoMapTutorial() { Raise(UserLockedIntoMapTutorial); }
	public void OnUserReleasedFromMapTutorial() { Raise(UserReleasedFromMapTutorial); }
	#endregion

	void Raise(EventHandler handler)
	{
		if (handler != null)
		{
			handler(this, EventArgs.Empty);
		}
	}
}
