/*
 * Runs a timed gesture challenge that teaches the pet a new interaction. SetGameEnabled picks a
 * not-yet-allowed interaction through FindTargetInteraction, stores the time in PlayerPrefs and
 * opens a pre-game window. Update draws that window's countdown and ends the game as a failure
 * when it runs out, while Start resumes the window after a restart if it is still open. StartGame
 * shows an intro dialog on early plays and runs the ReadySetGoScript countdown, after which
 * StartGesturePhase limits input to the target and StartTimer counts down. InteractionHandler
 * reports a match, and WaitThenShowEndUI restores the interaction map before EndGame permanently
 * allows the interaction on success.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace AssemblyCSharp
{
	public class GestureMiniGame : MiniGame
	{
		public GameObject MessageContainer;
		public GameObject TimerContainer;
		public Text GameMessage;
		public Text Header;
		public Text Timer;
		public Text DoThis;
		public Text CountDownText;
		public Text DebugText;
		public Text AltLaunchButtonCountdown;
		public Button OkButton;
		public Button StartButton;
		public Button AltButton;

		public ReadySetGoScript RSG;

		public Image TimerImage;
		public Color TimerRed;
		Color DefaultColor;
		/// <summary>
		/// PlayerPrefs key holding GameEnabledTime as the string form of DateTime.ToBinary, which
		/// Start reads back with FromBinary.
		/// </summary>
		const string GAME_ENABLED_TIME = "GestureGameEnabledTime";
		public DateTime GameEnabledTime;
		/// <summary>
		/// Length of the pre-game window; 5 minutes shows as 00:05:00 until Update starts ticking
		/// it down.
		/// </summary>
		float GameEnabledMinutes = 5f;
		/// <summary>
		/// Kept so InteractionHandler can stop this exact countdown on success.
		/// </summary>
		IEnumerator TimerCoroutine;
		InteractionController.Interaction TargetInteraction;
		float TimeRemaining;
		/// <summary>
		/// Seconds allowed for the gesture, and also the rate at which Update drains the timer
		/// image.
		/// </summary>
		float InitialTime = 10f;
		/// <summary>
		/// Non-amoeba pets begin the search at level AmoebaLevelCutoff + 1, which is 2.
		/// </summary>
		int AmoebaLevelCutoff = 1;

		Tweener tween;

		string SavedInitialText ;
		public override bool saveState
		{
			get
			{
				return true;
			}
		}
		public override string SAVED_LEVEL
		{
			get
			{
				return "GestureGameSavedLevel";
			}
		}

		public override string SAVED_STATE
		{
			get
			{
				return "GestureGameSavedState";
			}
		}

		public override string SAVED_PLAYS
		{
			get
			{
				return "GestureGameSavedPlays";
			}
		}

		void Start()
		{
			CurrentLevel = 0;
			if (GameEnabled)
			{
				UIEvents.instance.TutorialFinished += new EventHandler(StartFromTutorial);
			}
			// Without a stored key, GameEnabledTime keeps its default DateTime.MinValue, so the
			// elapsed minutes below are huge and a saved PreGame state falls to NotPlaying.
			if (PlayerPrefs.HasKey(GAME_ENABLED_TIME))
			{
				Int64 gameEnabledBin = Convert.ToInt64(PlayerPrefs.GetString(GAME_ENABLED_TIME));
				GameEnabledTime = DateTime.FromBinary(gameEnabledBin);
			}
			TimeSpan elapsedSinceGameEnabled = DateTime.Now - GameEnabledTime;
			double totalMinutes = elapsedSinceGameEnabled.TotalMinutes;
			DefaultColor = TimerImage.color;
			switch (CurrentState)
			{
				case GameState.PreGame:
				if (UserModel.CurrentUser.Monster.Model != EvolutionController.MonsterModel.AMOEBA)
				{
					// Non-amoeba pets skip the low levels: with the cutoff of 1, the search begins
					// at level 2.
					CurrentLevel = System.Math.Max(CurrentLevel, AmoebaLevelCutoff + 1);
				}
				// Resumes only while the 5-minute window is open and a target can still be found;
				// the 3-second delay comes before the UI is restored.
				if (totalMinutes < GameEnabledMinutes && FindTargetInteraction(CurrentLevel))
				{
					StartCoroutine(WaitThenResume(3f));
				}
				else
				{
						CurrentState = GameState.NotPlaying;
				}
				break;
			}
		}

		void OnEnable()
		{
			InteractionController.GenericInteractionEvent += InteractionHandler;
		}

		void OnDisable()
		{
			InteractionController.GenericInteractionEvent -= InteractionHandler;
		}
		public void StartFromNotification(object sender, EventArgs args)
		{
			SavedInitialText  = String.Format("Start playing before {0} forgets the trick", UserModel.CurrentUser.Monster.Name );
			StartCoroutine(WaitThenLaunch(2f));
		}

		public void StartFromTutorial(object sender, EventArgs args)
		{
			string monsterName = UserModel.CurrentUser.Monster.Name;
			SavedInitialText = String.Format("When you have been walking a lot {0} gets excited and invents new ways to play with you. {1}", 
			                                 monsterName, 
			                                 String.Format("Start playing before {0} forgets the trick", monsterName)
			                                );
			StartCoroutine(WaitThenLaunch(10f));
		}

		public void DebugStart()
		{
			StartCoroutine(WaitThenLaunch(0f));
		}

		IEnumerator WaitThenLaunch(float waitTime)
		{
			yield return new WaitForSeconds(waitTime);

			// Polls once a second until CanShowDialog allows it, so the new-trick menu waits for
			// the dialog controller.
			while (!DialogController.instance.CanShowDialog())
			{
				yield return new WaitForSeconds(1f);
			}

			SetGameEnabled();

		}

		IEnumerator WaitThenResume(float waitTime)
		{
			yield return new WaitForSeconds(waitTime);
			AltButton.gameObject.SetActive(true);
			SetOrResumePreGame();


		}

		/// <summary>
		/// Shows the full window length on both countdown labels until Update's first tick replaces
		/// it. The first call formats {0} in GameMessage with the pet's name and caches the result
		/// in SavedInitialText. Later calls, and launches that set SavedInitialText beforehand,
		/// reuse that text without formatting again.
		/// </summary>
		void SetOrResumePreGame()
		{
			TimeSpan ts = TimeSpan.FromMinutes(GameEnabledMinutes);
			string clockText = ts.ToString();
			CountDownText.text = clockText;
			AltLaunchButtonCountdown.text = clockText;
			if (SavedInitialText == null)
			{
				GameMessage.text = String.Format(GameMessage.text, UserModel.CurrentUser.Monster.Name);
				SavedInitialText = GameMessage.text;
			}
			else
			{
				GameMessage.text = SavedInitialText;
			}

		}
		void SetGameEnabled()
		{

			if (UserModel.CurrentUser.Monster.Model != EvolutionController.MonsterModel.AMOEBA)
			{
				CurrentLevel = System.Math.Max(CurrentLevel, AmoebaLevelCutoff + 1);
			}
	
			// When no target is found nothing changes and the state stays as it was. Otherwise the
			// enable time is both kept and persisted, which is what lets Start resume this window
			// after a restart.
			if (FindTargetInteraction(CurrentLevel))
			{
				CurrentState = GameState.PreGame;
				GameEnabledTime = DateTime.Now;
				PlayerPrefs.SetString(GAME_ENABLED_TIME, GameEnabledTime.ToBinary().ToString());
				Header.text = "New Trick!";
				UI.ShowMenu();
				DoThis.gameObject.SetActive(true);
				StartButton.gameObject.SetActive(true);
				OkButton.gameObject.SetActive(false);
				SetOrResumePreGame();

			}
		}

		public override void StartGame()
		{
			base.StartGame();
			CurrentState = GameState.ReadySetGo;
			gameObject.SetActive(true);
			TimerImage.color = DefaultColor;
			TimerImage.fillAmount = 1f;
			MessageContainer.SetActive(true);
			// TimeRemaining still holds the previous run's value here; StartTimer resets it.
			Timer.text = string.Format("{0}", TimeRemaining.ToString());
			// The intro dialog is shown on the first three plays. The countdown starts once the
			// dialog is dismissed, or at once when no dialog comes back.
			if (TimesPlayed < 3)
			{
				// Show Intro
				var dialog = DialogController.instance.ShowDialogForID("gesture001", string.Empty);
				if (dialog!= null)
				{
					dialog.DialogDismissed += (e) =>
					{
						RSG.RSGDone += StartGesturePhase;
						RSG.DoCountdown();
					};
				}
				else
				{
					RSG.RSGDone += StartGesturePhase;
					RSG.DoCountdown();
				}
			}
			else
			{
				RSG.RSGDone += StartGesturePhase;
				RSG.DoCountdown();

			}

		}

		/// <summary>
		/// Picks a random interaction for the level from those the InteractionController does not
		/// yet allow. With none left it tries the next level, except that amoeba pets search no
		/// level from AmoebaLevelCutoff on. Returns false once the levels in MiniGameData are exhausted.
		/// </summary>
		bool FindTargetInteraction(int level)
		{
			if (MiniGameData.Count > level)
			{
				List<InteractionController.Interaction> available = new List<InteractionController.Interaction>();
				var interactions = MiniGameData[level] as List<object>;
				// Every entry must be a string naming an InteractionController.Interaction member;
				// otherwise the cast or Enum.Parse throws.
				foreach(string interactionName in interactions)
				{

					InteractionController.Interaction interaction = (InteractionController.Interaction)Enum.Parse (typeof(InteractionController.Interaction), interactionName);
					// Only interactions not yet allowed qualify. EndGame allows the target on
					// success, so a learned trick is not offered again.
					if (!InteractionController.instance.IsInteractionAllowed(interaction))
					{
						available.Add(interaction);
					}
				}
				if (available.Count > 1)
				{

					int randomInteraction = UnityEngine.Random.Range(0, available.Count);
					TargetInteraction = available[randomInteraction];
					return true;
				}
				else if (available.Count == 1)
				{
					TargetInteraction = available[0];
					return true;
				}
				else if (UserModel.CurrentUser.Monster.Model == EvolutionController.MonsterModel.AMOEBA && level + 1 >= AmoebaLevelCutoff)
				{
					return false;
				}
				else
				{
					return FindTargetInteraction(level + 1);
				}

			}
			return false;
		}

		void Update()
		{
			if (CurrentState == GameState.Playing)
			{
				// Draining 1/InitialTime per second takes the fill from 1 to 0 over the 10 seconds
				// that StartTimer counts. Below 0.25, which is the last 2.5 seconds, the colour
				// eases toward TimerRed.
				TimerImage.fillAmount -= (1.0f / InitialTime) * Time.deltaTime;
				if (TimerImage.fillAmount < 0.25f)
				{
					TimerImage.color = Color.Lerp(TimerImage.color, TimerRed, 1f * Time.deltaTime);
				}
			}
			else if (CurrentState == GameState.PreGame)
			{
				TimeSpan elapsed = DateTime.Now - GameEnabledTime;

				double remainingMinutes = GameEnabledMinutes - elapsed.TotalMinutes;
				if (remainingMinutes > 0f)
				{

					char sep = ':';

					TimeSpan ts = TimeSpan.FromMinutes(remainingMinutes);
					// A remainingMinutes of 3.5 becomes a DateTime of 3 min 30 s in ticks and
					// prints as 0:03:30. The leading 0 is copied literally, and ':' is the
					// culture's time separator.
					string clockText = string.Format("{0:0" + sep + "mm" + sep + "ss}", new DateTime(ts.Ticks));
					CountDownText.text = clockText;
					AltLaunchButtonCountdown.text = clockText;



				}
				else
				{
					// The window expired without a play, so the game ends as a failure.
					EndGame(false);
				}

			}


		}

		public override void EndGame(bool success)
		{
			base.EndGame(success);
			Header.text = success ? "YOU DID IT!" : "TRY AGAIN!";
			GameMessage.text = success ? "Now you can do this move anytime! Have fun!" : "Don't worry, you'll get more chances to try this trick" ;
			if (success)
			{
				InteractionController.instance.SetInteractionAllowable (TargetInteraction, true);
			}
			var mv = MessageContainer.GetComponent<MenuVisibility>();
			MessageContainer.SetActive(true);
			DoThis.gameObject.SetActive(false);
			StartButton.gameObject.SetActive(false);
			OkButton.gameObject.SetActive(true);
			TimerContainer.SetActive(false);
			AltButton.gameObject.SetActive(false);
			mv.ShowMenu();
		}

		public virtual void HidePanel()
		{
			var mv = MessageContainer.GetComponent<MenuVisibility>();
			mv.HideMenu();
		}

		void GestureSuccess(bool success)
		{
			// A success waits 3 seconds before the end screen appears; a timeout shows it at once.
			float delay = success? 3.0f : .0f;
			StartCoroutine(WaitThenShowEndUI(delay, success));
		}

		public void StartGesturePhase()
		{
			// Unsubscribing first stops each StartGame from adding one more handler to RSGDone.
			RSG.RSGDone -= StartGesturePhase;
			CurrentState = GameState.Playing;
			TimerContainer.SetActive(true);
			TimerCoroutine = StartTimer();
			StartCoroutine(TimerCoroutine);
		}
		IEnumerator WaitThenShowEndUI(float waitTime, bool success)
		{
			// Setting Over at once, before the delay, stops InteractionHandler from counting
			// further matches. Restoring the map undoes the SetOnlyInteraction call made in
			// StartTimer.
			CurrentState = GameState.Over;
			Playing = false;
			InteractionController.GenericInteractionEvent -= InteractionHandler;
			InteractionController.instance.RestoreInteractionMap ();
			yield return new WaitForSeconds(waitTime);
			EndGame(success);

		}

		IEnumerator StartTimer()
		{
			TimeRemaining = InitialTime;
			// Only the target interaction is permitted while the clock runs.
			InteractionController.instance.SetOnlyInteraction (TargetInteraction);
			Timer.text = string.Format("{0}", TimeRemaining.ToString());
			Playing = true;
			// Decrements once per second, so the game fails after 10 ticks unless
			// InteractionHandler stops this coroutine first.
			while (TimeRemaining > 0)
			{
				yield return new WaitForSeconds(1);
				TimeRemaining--;
				Timer.text = string.Format("{0}", TimeRemaining.ToString());
			}
			Timer.text = "0";
			Playing = false;
			GestureSuccess(false);
		}


		public void InteractionHandler(InteractionController.Interaction interaction)
		{
			// A tap during the pre-game window hides the menu but leaves the alternate launch
			// button showing.
			if (interaction == InteractionController.Interaction.Tap && CurrentState == GameState.PreGame)
			{
				UI.HideMenu();
				AltButton.gameObject.SetActive(true);
			}
			if (CurrentState == GameState.Playing && interaction == TargetInteraction)
			{
				StopCoroutine(TimerCoroutine);
				GestureSuccess(true);

			}
		}
	}
}
