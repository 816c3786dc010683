using UnityEngine;
using UnityEngine.UI;
using AssemblyCSharp;

public static partial class MainScene
{
	/// <summary>
	/// The mini-games, started through MiniGamesController: the apple throw (its panels, target and
	/// miss zone, the start dialog's button, the quit button with its dialog, the game-over dialog's
	/// button; prefabs from Resources/AppleGame) and the gesture game (its panel, countdown and
	/// buttons). Both read their levels from Resources/MiniGames.
	/// </summary>
	static void BuildMiniGames()
	{
		T Part<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }
		GameObject Hidden(string name) { GameObject g = new GameObject(name); g.SetActive(false); return g; }
		Button ButtonOn(MenuVisibility menu, string name) { return MainScene.Part(menu.gameObject, name, typeof(Button)).GetComponent<Button>(); }

		MiniGamesController controller = Part<MiniGamesController>("MiniGames");
		new GameObject("Apple Spawn Point");
		GameObject fading = Resources.Load<GameObject>("AppleGame/FadingScore");
		Part<AppleMissDetectorScript>("AppleMissZone").MissPrefab = fading;

		// Inactive while its fields are set, so its Awake reads them as a scene's would.
		AppleMiniGame apple = Hidden("AppleMiniGame").AddComponent<AppleMiniGame>();
		apple.MiniGameDataJSON = Resources.Load<TextAsset>("MiniGames/AppleGameLevels");
		apple.GameEnabled = true;
		apple.UI = Part<MenuVisibility>("AppleGameUI");
		apple.GameStartDialog = Part<MenuVisibility>("AppleGameStartDialog");
		apple.QuitDialog = Part<MenuVisibility>("AppleGameQuitDialog");
		apple.GameOverDialog = Part<MenuVisibility>("AppleGameOverDialog");
		apple.Apple = Resources.Load<GameObject>("AppleGame/Apple");
		apple.TargetPrefab = Resources.Load<GameObject>("AppleGame/Target");
		AppleTargetCollisionScript rings = apple.TargetPrefab.GetComponent<AppleTargetCollisionScript>();
		rings.ScoreSpritePrefab = fading;
		rings.Reticle = fading;
		rings.ParticlePrefab = Resources.Load<GameObject>("AppleGame/HitParticles");
		apple.Tutorial = Hidden("AppleTutorial");
		apple.Tutorial.AddComponent<AppleTutorialController>();
		apple.PrecisionMode = new GameObject("PrecisionMode");
		apple.WinObject = Hidden("AppleGameWin");
		apple.ScoreDisplay = Part<Text>("AppleScore");
		apple.GameTypeString = Part<Text>("AppleGameType");
		apple.GameWinMessage = Part<Text>("AppleWinMessage");
		apple.GameWinSubstring = Part<Text>("AppleWinSubstring");
		apple.LaunchDialog = Part<Text>("AppleLaunchText");
		apple.LevelUpString = Part<Text>("AppleLevelUp");
		apple.LevelUpSubstring = Part<Text>("AppleLevelUpSubstring");
		apple.DebugLevel = Part<Text>("AppleDebugLevel");
		apple.TutorialText = Part<Text>("AppleTutorialText");
		apple.AppleWinRewardText = Part<Text>("AppleWinReward");
		apple.ScoreBackground = Part<Image>("AppleScoreBackground");
		apple.LevelUp = Part<Image>("AppleLevelUpImage");
		apple.LevelUp.gameObject.SetActive(false);
		apple.TutorialApple = Part<Image>("AppleTutorialApple");
		apple.LevelUpBackground = Part<CanvasGroup>("AppleLevelUpBackground");
		apple.ShowTargetToggle = Part<Toggle>("AppleShowTarget");
		apple.gameObject.SetActive(true);
		// Each button on the panel that shows it: the start dialog's, the quit button on the game's
		// screen, the quit dialog's Yes and No, and the game-over dialog's, which hides it.
		Button start = ButtonOn(apple.GameStartDialog, "AppleGameStartButton");
		start.onClick.AddListener(() => controller.StartMiniGame(apple));
		start.onClick.AddListener(apple.DismissStartDialog);
		ButtonOn(apple.UI, "AppleGameQuitButton").onClick.AddListener(apple.QuitDialog.ShowMenu);
		Button quit = ButtonOn(apple.QuitDialog, "AppleGameQuitYesButton");
		quit.onClick.AddListener(() => apple.EndGame(false));
		quit.onClick.AddListener(apple.QuitDialog.HideMenu);
		ButtonOn(apple.QuitDialog, "AppleGameQuitNoButton").onClick.AddListener(apple.QuitDialog.HideMenu);
		ButtonOn(apple.GameOverDialog, "AppleGameOverButton").onClick.AddListener(apple.GameOverDialog.HideMenu);

		GestureMiniGame gesture = Hidden("GestureMiniGame").AddComponent<GestureMiniGame>();
		gesture.MiniGameDataJSON = Resources.Load<TextAsset>("MiniGames/GestureGameLevels");
		gesture.GameEnabled = true;
		gesture.UI = Part<MenuVisibility>("GestureMessage");
		gesture.MessageContainer = gesture.UI.gameObject;
		gesture.TimerContainer = Hidden("GestureTimer");
		gesture.GameMessage = Part<Text>("GestureGameMessage");
		gesture.Header = Part<Text>("GestureHeader");
		gesture.Timer = Part<Text>("GestureTimerText");
		gesture.DoThis = Part<Text>("GestureDoThis");
		gesture.CountDownText = Part<Text>("GestureCountDown");
		gesture.DebugText = Part<Text>("GestureDebug");
		gesture.AltLaunchButtonCountdown = Part<Text>("GestureAltCountDown");
		gesture.OkButton = Part<Button>("GestureOkButton");
		gesture.StartButton = Part<Button>("GestureStartButton");
		gesture.AltButton = Hidden("GestureAltButton").AddComponent<Button>();
		gesture.TimerImage = Part<Image>("GestureTimerImage");
		gesture.RSG = Part<Text>("GestureReadySetGo").gameObject.AddComponent<ReadySetGoScript>();
		gesture.RSG.Messages = new[] { "Ready", "Set", "Go!" };
		gesture.RSG.TotalDuration = gesture.RSG.DoneTime = 3f;
		gesture.StartButton.onClick.AddListener(() => controller.StartMiniGame(gesture));
		gesture.StartButton.onClick.AddListener(gesture.HidePanel);
		// The alternate launch button, left when the offer's panel is gone (a tap, a later start).
		gesture.AltButton.onClick.AddListener(() => controller.StartMiniGame(gesture));
		// The game's object is off between plays: StartGame turns it on, which listens again.
		gesture.OkButton.onClick.AddListener(gesture.HidePanel);
		gesture.OkButton.onClick.AddListener(() => gesture.gameObject.SetActive(false));
		gesture.gameObject.SetActive(true);
	}
}
