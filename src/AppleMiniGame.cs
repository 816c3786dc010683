/*
 * Runs an apple-throwing mini game: the player drags an apple under a finger, swipes to throw it
 * at a target, and tries to reach a point total within a throw budget. Touch updates from
 * ThrowSwipeHandler place a kinematic apple, and the recognized swipe turns it into a physics
 * throw. Target and apple scripts report points back through EndThrow, which decides win or bust,
 * grants reward apples, may level up, and queues ResetGame. StartGame and EndGame must be called
 * in pairs: each adds or removes the camera offsets and the swipe handlers that the other one
 * undoes. Score, apples used, wins and the intermediate throw target are stored in PlayerPrefs.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class AppleMiniGame : MiniGame
{
    public GameObject Apple;
    public GameObject TargetPrefab;
    public GameObject Tutorial;
    public GameObject PrecisionMode;
    public GameObject WinObject;

    public MenuVisibility GameStartDialog;
    public MenuVisibility QuitDialog;
    public MenuVisibility GameOverDialog;

    public Text ScoreDisplay;
    public Text GameTypeString;
    public Text GameWinMessage;
    public Text GameWinSubstring;
    public Text LaunchDialog;
    public Text LevelUpString;
    public Text LevelUpSubstring;
    public Text DebugLevel;
    public Text TutorialText;
    public Text AppleWinRewardText;

    public Image ScoreBackground;
    public Image LevelUp;
    public Image TutorialApple;

    public CanvasGroup LevelUpBackground;

    public Toggle ShowTargetToggle;

    public Animator TutorialAnimation;


    /// <summary>
    /// Lower and upper bounds for throwSpeed in ThrowSwipe; Start sets them to 1 and 40.
    /// </summary>
    public float MinVelocity { get; set; }
    public float MaxVelocity { get; set; }

    /// <summary>
    /// When true, the vertical extent of the up segment of the swipe drives diff in ThrowSwipe;
    /// when false, the down segment does.
    /// </summary>
    public bool UseDownswipeForAzimuth { get; set; }
    public override bool saveState { get { return false; } }

    private const int     highScore                        = 0;
    private const float   BestDistance                     = 0f;
    /// <summary>
    /// Camera offsets and rotation that StartGame adds with a two-second tween and EndGame
    /// subtracts again.
    /// </summary>
    private const float   CameraY                          = -1.81f;
    private const float   CameraZ                          = -8f;
    private const float   CameraRot                        = -6.5f;
    private const float   MiniDistanceMultiplier           = 1.0f;
    private const bool    UnlimitedApples                  = false;
    private const bool    SpawnAppleAtTouch                = true;
    /// <summary>
    /// PlayerPrefs keys for the values Start restores and the game writes back during play.
    /// </summary>
    private const string  HIGH_SCORE                       = "HighScore";
    private const string  USED_APPLES                      = "UsedApples";
    private const string  APPLE_GAME_LEVEL                 = "AppleGameLevel";
    private const string  INTERMEDIATE_THROW_TARGET        = "IntermediateThrowTarget";
    private const string  NUM_WINS                         = "NumWins";
    private const string TUTORIAL_DONE                     = "Tutorial";

    public override string SAVED_LEVEL                     { get { return "AppleGameSavedLevel"; } }
    public override string SAVED_STATE                     { get { return "AppleGameSavedState"; } }
    public override string SAVED_PLAYS                     { get { return "AppleGameSavedPlays"; } }

    private ThrowSwipeHandler swipeRecognizer;
    /// <summary>
    /// Every apple made by UpdateAppleScreenPos, so that EndGame can destroy whatever is still in
    /// the scene; AppleStopped removes entries one at a time.
    /// </summary>
    private readonly List<GameObject> Apples               = new List<GameObject>();
    private GameObject                Target;
    /// <summary>
    /// The apple currently held under the finger; null between throws, so the next touch update
    /// creates a new one.
    /// </summary>
    private GameObject                AppleInstance;
    private int                       score;
    private int                       usedApples;
    /// <summary>
    /// Kept so that Update and EndGame can cancel a pending ResetGame.
    /// </summary>
    private IEnumerator               ResetCoroutine;
    /// <summary>
    /// Non-null while a zero-apple check is pending, which stops the AppleCount handler from
    /// starting a second one.
    /// </summary>
    private IEnumerator               ZeroAppleCoroutine;
    private int                       ScoreThreshold;
    private int                       TargetNumThrows;
    /// <summary>
    /// Throw budget for the current level; -1 means no round has been won yet, and
    /// PopulateLevelData then asks for "as few throws as possible".
    /// </summary>
    private int                       TempThrowTarget      = -1;
    private AppleGameType             GameType;
    private int                       numWins;
    /// <summary>
    /// Gates UpdateAppleScreenPos, so no apple is spawned or moved while a dialog is open or a
    /// reset is waiting.
    /// </summary>
    private bool                      canThrow;
    private bool                      doTutorial           = true;

    public Color WinColor;
    public Color FailColor;
    public Color MessageColor;

    private Dictionary<string, object> LevelData;
    private Vector3 AppleSpawnPoint;

    /// <summary>
    /// AtLeast wins on any score at or above the threshold; Exact wins only on the exact value, and
    /// overshooting busts.
    /// </summary>
    private enum AppleGameType
    {
        AtLeast,
        Exact
    }
	
	private void Start ()
	{
	    // Subscriptions: the tutorial's end button blocks throwing and the generic dialog button
	    // allows it again, so both canThrow and TouchyManager stay in step.
	    SA_Singleton<UIEvents>.instance.LaunchAppleMiniGame += ShowLaunchDialog;

	    SA_Singleton<UIEvents>.instance.ShowEndAppleGameTutorialButton += (sender, e) =>
	    {
	        canThrow = false;
	        SA_Singleton<TouchyManager>.instance.AllowThrows = false;
	    };

	    SA_Singleton<UIEvents>.instance.GenericExpandingDialogButtonClicked += (sender, e) =>
	    {
	        canThrow = true;
	        SA_Singleton<TouchyManager>.instance.AllowThrows = true;
	    };

	    // Restores progress saved by earlier sessions; any key that is missing keeps the field's
	    // default value.
	    if (PlayerPrefs.HasKey(USED_APPLES))
	    {
	        usedApples = PlayerPrefs.GetInt(USED_APPLES);
	    }
	
	    if (PlayerPrefs.HasKey(INTERMEDIATE_THROW_TARGET))
	    {
	        TempThrowTarget = PlayerPrefs.GetInt(INTERMEDIATE_THROW_TARGET);
	    }
	
	    if (PlayerPrefs.HasKey(HIGH_SCORE))
	    {
	        score = PlayerPrefs.GetInt(HIGH_SCORE);
	        ScoreDisplay.text = string.Format("{0} with {1}", score, usedApples);
	    }

        if (PlayerPrefs.HasKey(NUM_WINS))
        {
            numWins = PlayerPrefs.GetInt(NUM_WINS);
        }

        if (PlayerPrefs.HasKey(TUTORIAL_DONE))
        {
            doTutorial = PlayerPrefs.GetInt(TUTORIAL_DONE) == 0;
        }

	    // The recognizer starts disabled and StartGame enables it, so swipes made outside the game
	    // are ignored.
	    swipeRecognizer = new ThrowSwipeHandler();
		swipeRecognizer.enabled = false;
		TouchKit.addGestureRecognizer( swipeRecognizer );
		Physics.gravity = new Vector3(0, -8.8f, 0);

        // A single target instance is reused for every round and stays hidden until StartGame.
        Target = Instantiate( TargetPrefab );
        Target.gameObject.SetActive( false );

	    MinVelocity = 1f;
	    MaxVelocity = 40f;
	    UseDownswipeForAzimuth = true;

	    ShowTargetToggle.onValueChanged.AddListener(ShowTarget);

	    PopulateLevelData();

        SA_Singleton<TouchyManager>.instance.SpawnObject = Apple;
	    AppleSpawnPoint = GameObject.Find("Apple Spawn Point").transform.position;
        // TouchyManager stays off until StartGame turns it on.
        SA_Singleton<TouchyManager>.instance.gameObject.SetActive(false);
        // Whatever the saved tutorial flag said, this line sets doTutorial from TimesPlayed, so
        // the tutorial runs only on the first play.
        doTutorial = TimesPlayed == 0;

        // When AppleCount drops to zero or below, throwing is switched off and the game-over
        // dialog appears after a two-second grace period; if apples arrive before then, the
        // pending check is cancelled.
        UserModel.CurrentUser.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == "AppleCount")
            {
                if (UserModel.CurrentUser.AppleCount <= 0)
                {
                    SA_Singleton<TouchyManager>.instance.gameObject.SetActive(false);

                    if (ZeroAppleCoroutine == null)
                    {
                        ZeroAppleCoroutine = WaitThenCheckForZeroApples();
                        StartCoroutine(ZeroAppleCoroutine);
                    }
                }
                else
                {
                    SA_Singleton<TouchyManager>.instance.gameObject.SetActive(true);
                    if (ZeroAppleCoroutine != null) StopCoroutine(ZeroAppleCoroutine);
                    ZeroAppleCoroutine = null;
                }
            }
        };
	}

    private void ShowLaunchDialog(object sender, EventArgs e)
    {
        if (GameEnabled)
        {
            GameStartDialog.ShowMenu();
        }
    }

	/// <summary>
	/// Called by target collision scripts with the points earned. Example with a threshold of 50: a
	/// score of 45 plus 10 gives 55, which busts in Exact mode and wins in AtLeast mode; a score
	/// under 50 just continues the round.
	/// </summary>
	public void EndThrow( int scoreDelta )
    {
        // An apple still in flight when the round was decided scores nothing.
        if (CurrentState != GameState.Playing) return;

		score += scoreDelta;

		PlayerPrefs.SetInt( HIGH_SCORE, score );
        ScoreDisplay.text = string.Format("{0} with {1}", score, usedApples);

        if (score == ScoreThreshold)
        {
            DoWinCondition(true);
        }
        else if (score > ScoreThreshold)
        {
            if (GameType == AppleGameType.Exact)
            {
                DoWinCondition(false);
            }
            else
            {
                DoWinCondition(true);
            }
        }
    }
	
	/// <summary>
	/// Tapping while a round result is showing skips the wait: it hides the result and level-up
	/// visuals and restarts the reset with no delay.
	/// </summary>
	private void Update ()
    {
        if (Input.GetMouseButtonUp(0))
        {
            if (GameStartDialog.IsVisible()) GameStartDialog.HideMenu();
            if (CurrentState == GameState.Resetting)
            {
                WinObject.SetActive(false);
                LevelUp.gameObject.SetActive(false);
                LevelUpBackground.alpha = 0;

                if (ResetCoroutine != null)
                {
                    StopCoroutine(ResetCoroutine);
                    StartCoroutine(ResetGame(0.0f));
                }
            }
        }
	}

    public void DismissStartDialog()
    {
        if (GameStartDialog.IsVisible())
        {
            Debug.Log("Hide menu");
            GameStartDialog.HideMenu();
        }
    }

    public void ShowTarget(bool show)
    {
        Target.SetActive(show);
    }
	
	/// <summary>
	/// Sets up a round: optional tutorial, input enabled, swipe handlers added, camera tweened in,
	/// and the target's collision scripts pointed back at this controller.
	/// </summary>
	public override void StartGame ()
	{
        if (doTutorial)
        {
            var tutorial = Tutorial.GetComponent<AppleTutorialController>();
            tutorial.StartTutorial();
        }

        base.StartGame();
        SA_Singleton<DialogController>.instance.AllowDialogs = false;
        SA_Singleton<UIEvents>.instance.OnAppleButtonDisabled();
        CurrentState = GameState.Playing;
        GlobalDispatcher.monster.to.disableInteraction();
        UI.ShowMenu();
        SA_Singleton<TouchyManager>.instance.gameObject.SetActive(true);

        canThrow = true;
        SA_Singleton<TouchyManager>.instance.AllowThrows = true;
        // These handlers are removed in EndGame; starting again without ending first would
        // subscribe them twice.
        swipeRecognizer.gestureRecognizedEvent += ThrowSwipe;
        swipeRecognizer.touchUpdatedEvent += UpdateAppleScreenPos;
        swipeRecognizer.enabled = true;

	    var scale = (int)UserModel.CurrentUser.Monster.Model == 0 ? 1f : 1f;

        Camera.main.transform.DOMoveZ(Camera.main.transform.position.z + CameraZ * scale, 2);
        Camera.main.transform.DOMoveY(Camera.main.transform.position.y + CameraY * scale, 2);
        Camera.main.transform.DORotate(new Vector3(0, CameraRot, 0), 2);

        Target.gameObject.SetActive(true);
        AppleTargetCollisionScript[] ObstacleScripts = Target.GetComponentsInChildren<AppleTargetCollisionScript>();

        foreach (AppleTargetCollisionScript Obstacle in ObstacleScripts)
        {
            Obstacle.GameController = this;
        }

        // Reloaded here so that the goal text matches CurrentLevel as it stands after
        // base.StartGame.
        PopulateLevelData();

        GameWinMessage.text = string.Empty;
        GameWinSubstring.text = string.Empty;
        ScoreBackground.color = Color.clear;

        SA_Singleton<InteractionController>.instance.SetMechanimTrigger("AppleIdle");

        DebugLevel.text = CurrentLevel.ToString();
	}

    /// <summary>
    /// Drops count apples at the spawn point, 0.1 seconds apart; these apples are not tracked in
    /// Apples.
    /// </summary>
    IEnumerator SpawnApples(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Instantiate(Apple, AppleSpawnPoint, Apple.transform.rotation);
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Reads points, throws and type for the current level, then rebuilds the goal, launch and
    /// debug texts and the precision-mode indicator.
    /// </summary>
    private void PopulateLevelData()
    {
        if (MiniGameData != null && MiniGameData.Count > 0)
        {
            // Levels beyond the data reuse the last entry; with 5 entries, CurrentLevel 7 reads
            // index 4.
            object level = CurrentLevel < MiniGameData.Count ? MiniGameData[CurrentLevel] : MiniGameData[MiniGameData.Count - 1];
            LevelData = level as Dictionary<string, object>;
            if (LevelData != null)
            {
                // Defaults of 50 points, 2 throws and AtLeast apply only when a key is missing; if
                // the entry is not a dictionary, the previous values are kept.
                ScoreThreshold = LevelData.ContainsKey("points") ? Convert.ToInt32(LevelData["points"]) : 50;
                TargetNumThrows = LevelData.ContainsKey("throws") ? Convert.ToInt32(LevelData["throws"]) : 2;
                GameType = (AppleGameType)(LevelData.ContainsKey("type") ? Convert.ToInt32(LevelData["type"]) : 0);
            }
        }

        var throwGoal = string.Format("{0} {1}", ScoreThreshold, TempThrowTarget > 0 ? string.Format("with {0}", TempThrowTarget) : string.Empty);
        GameTypeString.text = throwGoal;

        // Example: Exact, 30 points, TempThrowTarget 4 gives "Get exactly 30 points in 4 throws or
        // less".
        LaunchDialog.text = string.Format("Get {0} {1} points in {2}",
            GameType == AppleGameType.AtLeast ? "at least" : "exactly", ScoreThreshold.ToString(),
            TempThrowTarget != -1 ? string.Format("{0} throws or less", TempThrowTarget.ToString()) : "as few throws as possible"
        );

        ScoreDisplay.text = string.Empty;

        if (Debug.isDebugBuild)
        {
            DebugLevel.text = string.Format("Current: {0} Level: {1}", TempThrowTarget, TargetNumThrows);
        }
        else
        {
            DebugLevel.gameObject.SetActive(false);
        }

        if (GameType == AppleGameType.Exact)
        {
            PrecisionMode.gameObject.SetActive(true);
        }
        else
        {
            PrecisionMode.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns early when the game is already over, so the camera offsets and handler removals are
    /// undone only once.
    /// </summary>
    public override void EndGame(bool success)
    {
        if (CurrentState == GameState.Over) return;

        CurrentState = GameState.Over;
        SA_Singleton<DialogController>.instance.AllowDialogs = true;

        canThrow = false;
        SA_Singleton<TouchyManager>.instance.AllowThrows = false;

        // Stops any pending reset so that it cannot set the state back to Playing after the game
        // has ended.
        if (ResetCoroutine != null)
        {
            StopCoroutine(ResetCoroutine);
        }

        base.EndGame(success);
        SA_Singleton<InteractionController>.instance.RestoreInteractionMap();
        SA_Singleton<UIEvents>.instance.OnAppleButtonEnabled();
        Target.SetActive(false);
        GlobalDispatcher.monster.to.enableInteraction();

        swipeRecognizer.enabled = false;
        UI.HideMenu();

        swipeRecognizer.gestureRecognizedEvent -= ThrowSwipe;
        swipeRecognizer.touchUpdatedEvent -= UpdateAppleScreenPos;

        WinObject.gameObject.SetActive(false);

        var scale = (int)UserModel.CurrentUser.Monster.Model == 0 ? 1f : 1f;

        // Subtracts the same offsets that StartGame added, which puts the camera back where it
        // started.
        Camera.main.transform.DOMoveZ(Camera.main.transform.position.z - CameraZ * scale, 2);
        Camera.main.transform.DOMoveY(Camera.main.transform.position.y - CameraY * scale, 2);
        Camera.main.transform.DORotate(new Vector3(0, 0, 0), 2f);

        foreach (GameObject apple in Apples)
        {
            Destroy(apple);
        }

        Apples.Clear();
        SA_Singleton<InteractionController>.instance.SetMechanimBool("AppleGame", false);
    }

    /// <summary>
    /// Throwing is blocked during the wait, then score and apples used are cleared and saved. The
    /// state is set to Playing last, so EndThrow ignores anything that lands during the wait.
    /// </summary>
    IEnumerator ResetGame(float waitTime)
    {
        canThrow = false;
        SA_Singleton<TouchyManager>.instance.AllowThrows = false;
        yield return new WaitForSeconds(waitTime);
        canThrow = true;
        SA_Singleton<TouchyManager>.instance.AllowThrows = true;
        PopulateLevelData();
        score = 0;
        usedApples = 0;
        ScoreDisplay.text = string.Empty;
        PlayerPrefs.SetInt( HIGH_SCORE, score );
        PlayerPrefs.SetInt(USED_APPLES, usedApples);
        WinObject.SetActive(false);
        ScoreBackground.color = Color.clear;
        // Turning the target off and on again runs OnDisable and OnEnable on its components.
        Target.SetActive(false);
        Target.SetActive(true);
        CurrentState = GameState.Playing;
    }

    IEnumerator WaitThenCheckForZeroApples()
    {
        yield return new WaitForSeconds(2);
        if (UserModel.CurrentUser.AppleCount <= 0)
        {
            GameOverDialog.ShowMenu();
        }
    }

    /// <summary>
    /// Shows the round result, tightens TempThrowTarget, grants reward apples on a win, and queues
    /// a reset after 5 seconds for a win or 3 seconds for a bust.
    /// </summary>
    private void DoWinCondition(bool won)
    {
        WinObject.SetActive(true);
        // Example: the first win uses 6 apples with TargetNumThrows 2, so the target becomes
        // max(5, 2) = 5; a later round with 4 apples gives max(2, min(3, 5)) = 3. The value never
        // falls below TargetNumThrows, and it also changes on a bust but is saved only on a win.
        TempThrowTarget = TempThrowTarget == -1 ? Mathf.Max(usedApples - 1, TargetNumThrows) : Mathf.Max(TargetNumThrows, Mathf.Min(usedApples - 1, TempThrowTarget));
        CurrentState = GameState.Resetting;

        if (won)
        {
            GameWinMessage.text = "YOU WON!";
            GameWinMessage.color = MessageColor;
            GameWinSubstring.color = MessageColor;
            GameWinSubstring.text = string.Format("{0} points in only {1} throws", score, usedApples);
            ScoreBackground.color = WinColor;

            // Only wins within the level's throw limit count toward a level-up.
            if (usedApples <= TargetNumThrows)
            {
                CheckLevelUp();
            }

            PlayerPrefs.SetInt(INTERMEDIATE_THROW_TARGET, TempThrowTarget);

            int numRewardApples = 0;

            // Rewards are compared against the target already updated above. Within the level
            // limit the player gets 5; within one of TempThrowTarget, Random.Range(2, 4) gives 2
            // or 3; otherwise Random.Range(1, 3) gives 1 or 2.
            if (usedApples <= TargetNumThrows)
            {
                numRewardApples = 5;
            }
            else if (usedApples <= TempThrowTarget + 1 )
            {
                numRewardApples = Random.Range(2, 4);
            }
            else
            {
                numRewardApples = Random.Range(1, 3);
            }

            SA_Singleton<LootDropController>.instance.RequestLootDropLikeRightNow(numRewardApples);
            AppleWinRewardText.text = string.Format("{0}\napple{1}", numRewardApples, numRewardApples > 1 ? "s" : string.Empty);

            ResetCoroutine = ResetGame(5f);
            StartCoroutine(ResetCoroutine);
        }
        else
        {
            GameWinMessage.text = "BUST!";
            GameWinMessage.color = FailColor;
            GameWinSubstring.text = string.Empty;
            ScoreBackground.color = FailColor;
            ResetCoroutine = ResetGame(3f);
            StartCoroutine(ResetCoroutine);
        }
    }

    /// <summary>
    /// Every third counted win starts a level-up; the win count persists across sessions.
    /// </summary>
    private void CheckLevelUp()
    {
        numWins++;

        PlayerPrefs.SetInt(NUM_WINS, numWins);

        if (numWins % 3 == 0)
        {
            StartCoroutine(DoLevelUp());
        }
    }

    /// <summary>
    /// Waits two seconds so the win message is seen first, then moves to the next level, clears the
    /// throw target back to -1, and fades the level-up banner in for three seconds.
    /// </summary>
    IEnumerator DoLevelUp()
    {
        yield return new WaitForSeconds(2);
        ++CurrentLevel;
        TempThrowTarget = -1;
        PopulateLevelData();
        WinObject.SetActive(false);
        LevelUp.gameObject.SetActive(true);
        LevelUp.DOFade(1f, 0.25f);
        LevelUpBackground.gameObject.SetActive(true);
        LevelUpBackground.DOFade(1f, 0.25f);
        LevelUpString.color = MessageColor;
        LevelUpSubstring.color = MessageColor;
        LevelUpSubstring.text = string.Format("Get {0} {1} points in as few throws as possible", GameType == AppleGameType.AtLeast ? "at least" : "exactly", ScoreThreshold);
        yield return new WaitForSeconds(3);
        LevelUp.DOFade(0f, 0.5f);
        LevelUpBackground.DOFade(0f, 0.5f);
    }

	/// <summary>
	/// Receives touch positions from the swipe recognizer. It places the held apple 1.5 units past
	/// the near clip plane and creates it, kinematic, on the first update.
	/// </summary>
	public void UpdateAppleScreenPos( Vector2 pos2d )
    {
        if (!canThrow) return;

		var pos1 = 	(Vector3)pos2d;
		pos1.z = Camera.main.nearClipPlane + 1.5f;
		pos1 = Camera.main.ScreenToWorldPoint(pos1);

        if (AppleInstance == null)
        {
            AppleInstance = Instantiate(Apple, pos1, transform.rotation);
            AppleInstance.name = "apple";
            var pBody = AppleInstance.GetComponent<Rigidbody>();
            pBody.velocity = Vector3.zero;
            pBody.isKinematic = true;
            Apples.Add(AppleInstance);
        }
        else
		{
            AppleInstance.transform.position = pos1; 
        }
	}
	
	/// <summary>
	/// Turns the recognized swipe into an impulse and a spin on the held apple, then lets go of it.
	/// </summary>
	private void ThrowSwipe( ThrowSwipeHandler r )
	{
		if (AppleInstance == null)
		{
		    Debug.LogWarning("No apple to throw!");
		    return;
		}

		var throwVel = Vector3.zero;
		var throwSpeed = 0f;
		var throwTorque = 0f;

		var apple = AppleInstance.GetComponent<Rigidbody>();

	    var tStart = Vector2.zero;
	    var tEnd = Vector2.zero;
	    var uStart = Vector2.zero;
	    var uEnd = Vector2.zero;
        var swipeDuration = 0.0f;

	    var isUpDownSwipe = false;
	    var isDownSwipe = false;

	    ThrowSwipeHandler.SwipeSegment downSwipe = null;
	    ThrowSwipeHandler.SwipeSegment upSwipe = null;

		// Only a final segment that has the Down bit counts as a throw; the earlier segments are
		// scanned for Up bits, and the last one found becomes upSwipe.
		if (r.SwipeSegments.Count >= 1)
		{
		    var seg = r.SwipeSegments[r.SwipeSegments.Count - 1];

            var flags = (int)seg.direction & (int)TKSwipeDirection.Down;
            var dir = (TKSwipeDirection)flags;

		    if (dir != TKSwipeDirection.None)
		    {
                downSwipe = r.SwipeSegments[r.SwipeSegments.Count - 1];

		        for (int i = 0; i < r.SwipeSegments.Count - 1; i++ )
		        {
                    seg = r.SwipeSegments[i];
                    flags = (int)seg.direction & (int)TKSwipeDirection.Up;
                    dir = (TKSwipeDirection)flags;

                    if (dir != TKSwipeDirection.None)
                    {
                        upSwipe = r.SwipeSegments[i];
                    }
                }
            }
		}
			
        if (downSwipe != null)
        {
            if (upSwipe != null)
            {
                isUpDownSwipe = true;
                tStart = upSwipe.start;
                tEnd = upSwipe.end;
            } 

            isDownSwipe = true;
            uStart = downSwipe.start;
            uEnd = downSwipe.end;
            // For an up-then-down swipe, the duration is the gap between the two segments' times;
            // otherwise the recognizer's total duration is used.
            swipeDuration = isUpDownSwipe ? (downSwipe.time - upSwipe.time) : r.swipeDuration;
        }
		
		//calculate the throwing speed and direction
		if (isDownSwipe)
		{
		    var vel = (uEnd - uStart).normalized;
		    // Swipe length in centimetres divided by seconds, so speed does not depend on screen
		    // density.
		    var upVel = (uEnd - uStart).magnitude/TouchKit.instance.ScreenPixelsPerCm / swipeDuration;

		    var dot = Vector2.Dot(vel, Vector2.right);

		    var upDiff = Mathf.Abs(Vector2.Dot(Vector2.up, tEnd - tStart));
            var downDiff = Mathf.Abs(Vector2.Dot(Vector2.up, uEnd - uStart));

            // diff is a fraction of the screen height; with no up segment, tStart and tEnd stay
            // zero, so upDiff is 0.
            var diff = UseDownswipeForAzimuth ? upDiff / Screen.height : downDiff / Screen.height;

            float upSpeed = upVel;

            float diffVelocityFactor = 1f - diff;

		    float zDistance = 25;

            // A larger diff aims the end point closer to the camera, which makes the throw
            // steeper: diff 0.6 gives 0.75 and diff 0.05 keeps 25.
            if (diff > 0.8f)
            {
                zDistance = 0.65f;
            }
            else if (diff > 0.5f)
            {
                zDistance = 0.75f;
            }
            else if (diff > 0.25f)
            {
                zDistance = 1f;
            }
            else if (diff > 0.1f)
            {
                zDistance = 1.5f;
            }

            // Example: diff 0.3 gives value 0.95, so 20 cm/s becomes 19, clamped to the range 1 to
            // 40.
            var value = 0.25f + diffVelocityFactor;

            Debug.Log(zDistance);

            throwSpeed = Mathf.Clamp(upSpeed * value, MinVelocity, MaxVelocity);

		    // The direction runs from the swipe start at a depth of 0.5 to the swipe end at
		    // zDistance, both converted to world space.
		    var nDownSwipe = (Vector3)uStart;
		    nDownSwipe.z = Camera.main.nearClipPlane + 0.5f;

		    var nUpSwipe = (Vector3)uEnd;
		    nUpSwipe.z = Camera.main.nearClipPlane + zDistance;

		    var nUpSwipe2 = (Vector3)uEnd;
		    nUpSwipe2.z = Camera.main.nearClipPlane + 0.5f;

		    Vector3 worldDownSwipe = Camera.main.ScreenToWorldPoint(nDownSwipe);
		    Vector3 worldUpSwipe = Camera.main.ScreenToWorldPoint(nUpSwipe);

		    Vector3 delta = worldUpSwipe - worldDownSwipe;
		    throwVel = delta.normalized * throwSpeed;

		    Debug.Log(string.Format("z distance: {0}, downswipe: {1}, upswipe {2}, upVel: {3}, FinalVel: {4}", zDistance, upDiff, downDiff, upVel, throwSpeed));
		    
            // Horizontal part of the normalized swipe, from -1 to 1, used as spin about the y
            // axis.
            throwTorque = dot;

            AppleThrown();
		}
		
		// Without a down swipe, throwVel and throwSpeed stay zero: the apple is released and
		// marked thrown but falls freely, and no apple is charged.
		apple.isKinematic = false;
		apple.AddForce( throwVel, ForceMode.Impulse );
		apple.AddTorque( throwSpeed, throwTorque, 0 );

		var applePhysics = AppleInstance.GetComponent<ApplePhysicsScript>();
        applePhysics.GameController = this;
		applePhysics.thrown = true;
        AppleInstance = null;
    }

    /// <summary>
    /// Charges one apple and counts the throw; lowering AppleCount triggers the zero-apple handler
    /// set up in Start.
    /// </summary>
    public void AppleThrown()
    {
        UserModel.CurrentUser.AppleCount--;
        usedApples++;
        ScoreDisplay.text = string.Format("{0} with {1}", score, usedApples);
        PlayerPrefs.SetInt(USED_APPLES, usedApples);

        if (doTutorial)
        {
            var tutorial = Tutorial.GetComponent<AppleTutorialController>();
            tutorial.TutorialThrowApple();
            doTutorial = false;
        }
    }

    /// <summary>
    /// Releases any held apple with a small forward push, without charging an apple.
    /// </summary>
    private void FailThrow()
    {
        if (AppleInstance != null)
        {
            var apple = AppleInstance.GetComponent<Rigidbody>();
            apple.isKinematic = false;
            apple.AddForce(Vector3.forward, ForceMode.Impulse);
            AppleInstance = null;
        }
    }

    /// <summary>
    /// Called once an apple comes to rest; removing it from Apples first keeps EndGame from
    /// destroying it twice.
    /// </summary>
    public void AppleStopped(GameObject thisApple)
    {
        Apples.Remove(thisApple);
        Destroy(thisApple);
    }
}
