/*
 * Turns touch gestures, device tilts and shakes into monster reactions. TouchKit recognizers and
 * TiltController events feed the handlers below. Each handler maps its input to an Interaction
 * flag, plays a matching Animator trigger only when that flag is in the allowed mask, and then
 * broadcasts the flag through GenericInteractionEvent. The mask starts as every flag but Tap and
 * is replaced by any mask saved in PlayerPrefs; SetInteractionAllowable saves each change back.
 * Handlers are attached only by addListeners. Disable and enable messages from GlobalDispatcher
 * nest through a counter that blocks listening until every disable is matched.
 */
#region Imports
using UnityEngine;
using System.Collections;
using System;
using System.Linq;

using System.Collections.Generic;
using UnityEngine.EventSystems;
#endregion

public class InteractionController : SA_Singleton<InteractionController>
{
    /// <summary>
    /// Raised for every recognised interaction whether or not it is allowed, so listeners also hear
    /// locked interactions; the mask gates animation (and the swipe-down analytics), not this
    /// event.
    /// </summary>
    public static event Action<Interaction> GenericInteractionEvent;
    /// <summary>
    /// The delegate is copied to a local before the null check so an unsubscribe in between cannot
    /// leave it null. Broadcasts are dropped while any menu is visible, though the caller's
    /// animation has already been triggered by then.
    /// </summary>
    static void OnGenericInteraction(Interaction i)
    {
        var handler = GenericInteractionEvent;
        if (handler != null && MenuVisibility.NumMenusVisible == 0)
        {
            handler(i);
        }
    }

    #region Constants
    /// <summary>
    /// Milliseconds within which a return to center may follow a forward tilt and still count as
    /// SnapBack; TiltHandler multiplies its seconds by 1000 to compare.
    /// </summary>
    const float SnapTimeToleranceInMS = 500f;
    /// <summary>
    /// Seconds, used by both shake coroutines: how long shaking must last before the Shake trigger,
    /// and how long after shaking stops before ShakeVal is reset.
    /// </summary>
    const float ShakeTimeThreshold = 3f;
    /// <summary>
    /// PlayerPrefs key under which the allowed mask is stored as an int.
    /// </summary>
    const string INTERACTIONS_MAP = "InteractionsMap";
    /// <summary>
    /// While this is true, IsInteractionAllowed returns true for every interaction and the
    /// AllowedInteractions mask has no effect. False, so the gesture game finds locked
    /// interactions to unlock.
    /// </summary>
    private bool AllowAllInteractions = false;
    /// <summary>
    /// Created and registered with TouchKit in Awake; their events reach this class only between
    /// addListeners and removeListeners.
    /// </summary>
    private TKSwipeRecognizer GestureHandler;
    private TKTapRecognizer TapHandler;
    /// <summary>
    /// Fetched from the same GameObject in Awake; every animation trigger goes through its
    /// MonsterAnimator.
    /// </summary>
    private MonsterAvatarController monsterAvatarController;
    private TKLongPressRecognizer LongPressHandler;
    #endregion

    #region Member Vars
    /// <summary>
    /// True while the handlers are subscribed; keeps addListeners from subscribing twice and
    /// removeListeners from removing what was never added.
    /// </summary>
    bool listening;
    /// <summary>
    /// Set while at least one disableInteraction is unmatched; addListeners does nothing until it
    /// clears.
    /// </summary>
    bool blockListen;
    /// <summary>
    /// Set by MonsterSpawned and not cleared in this class; DanceEndTimer checks it before touching
    /// the animator.
    /// </summary>
    bool monsterReady;
    /// <summary>
    /// Bit mask of Interaction flags whose animations may play.
    /// </summary>
    Interaction AllowedInteractions;
    /// <summary>
    /// Holds the previous tilt event of any kind, including back, so only a forward tilt directly
    /// followed by center can become SnapBack.
    /// </summary>
    TiltController.TiltDirection LastTiltDirection;
    /// <summary>
    /// Time.time of the last forward, left or right tilt; center and back do not move it.
    /// </summary>
    float LastTiltTime;
    float ShakeStartTime;
    /// <summary>
    /// Number of disables not yet matched by an enable; kept at zero or above.
    /// </summary>
    int disableCounts;
    /// <summary>
    /// Shared by the shake-start and shake-end timers, so starting either one cancels whichever is
    /// pending.
    /// </summary>
    IEnumerator ShakeCoroutine = null;

    /// <summary>
    /// Each flag is its own bit so masks can combine them; All is -1, with every bit set. Tilt and
    /// swipe flag names double as Animator trigger names through ToString, so renaming a member
    /// changes the trigger it fires.
    /// </summary>
    [Flags]
	public enum Interaction
	{
		None         = 0,
		Tap          = 1,
		SwipeRight   = 2,
		SwipeLeft    = 4,
		SwipeUp      = 8,
		SwipeDown    = 16,
		TiltLeft     = 32,
		TiltRight    = 64,
		TiltForward  = 128,
		TiltBack     = 256,
		Shake        = 512,
		SnapBack     = 1024,
		SwipeUpRight = 2048,
		SwipeUpLeft  = 4096,
		SwipeDownRight  = 8192,
		SwipeDownLeft   = 16384,
		EyePoke			= 32768,
		BellyPoke   	= 65536,
		LongPress		= 131072,
		All			= -1
	};
    #endregion

    #region Unity Event Functions

    /// <summary>
    /// Recognizers are registered here but not wired to handlers; that waits for addListeners. The
    /// lambda unlocks both poke interactions when the tutorial ends, and through
    /// SetInteractionAllowable it saves the new mask.
    /// </summary>
    void Awake()
    {
        monsterAvatarController = GetComponent<MonsterAvatarController>();
        GestureHandler = new TKSwipeRecognizer();
        TapHandler = new TKTapRecognizer();
        TapHandler.ignoreUiTouches = true;
        LongPressHandler = new TKLongPressRecognizer();

        TouchKit.addGestureRecognizer(TapHandler);
        TouchKit.addGestureRecognizer(GestureHandler);
        TouchKit.addGestureRecognizer(LongPressHandler);

       
        GlobalDispatcher.monster.to.disableInteraction += onDisableInteraction;
        GlobalDispatcher.monster.to.enableInteraction += onEnableInteraction;
        monsterAvatarController.NewMonsterSpawned += MonsterSpawned;
        UIEvents tutorialFinishedDispatcher = SA_Singleton<UIEvents>.instance;
        tutorialFinishedDispatcher.TutorialFinished += (object sender, EventArgs e) => {
            SetInteractionAllowable(Interaction.BellyPoke, true);
            SetInteractionAllowable(Interaction.EyePoke, true);
        };
        // Sum of all enum values: the listed flags add up to 262143 (bits 0 to 17), plus None (0)
        // and All (-1), giving 262142. That is every flag except Tap. A saved mask (interactions
        // unlocked since) replaces it.
        SetAllInteractionsAllowable();
        // Runs after the default so a previously saved mask wins; the default itself is not
        // written to PlayerPrefs.
        RestoreInteractionMap();
    }

    #endregion

    #region Public and Internal Methods

    /// <summary>
    /// Leaves the current mask untouched when no mask was ever saved.
    /// </summary>
    public void RestoreInteractionMap()
    {
        if (PlayerPrefs.HasKey(INTERACTIONS_MAP))
            AllowedInteractions = (Interaction)PlayerPrefs.GetInt(INTERACTIONS_MAP);
    }

    public void MonsterSpawned()
    {
        monsterReady = true;

    }

    /// <summary>
    /// Sets or clears the given bits and saves the whole mask. Example: mask Tap|Shake (513) with
    /// Shake disallowed becomes 513 &amp; ~512 = 1. Called during a suspension, it saves the
    /// narrowed mask over the one SuspendAllInteractions stored.
    /// </summary>
    public void SetInteractionAllowable(Interaction interaction, bool allowed)
    {
        if (allowed)
        {
            AllowedInteractions |= interaction;
        }
        else
        {
            AllowedInteractions &= ~interaction;
        }
        PlayerPrefs.SetInt(INTERACTIONS_MAP, (int)AllowedInteractions);
    }

    /// <summary>
    /// True when any bit of the argument is in the mask, so a combined argument passes if one of
    /// its flags is allowed. None (0) never passes unless AllowAllInteractions is set.
    /// </summary>
    public bool IsInteractionAllowed(Interaction interaction)
    {
        return ((AllowedInteractions & interaction) != 0) || AllowAllInteractions;
    }
	
	/// <summary>
	/// Subscribes the touch, tilt, shake and long-press handlers; does nothing if already listening
	/// or while a disable is outstanding.
	/// </summary>
	public void addListeners()
	{
		if (!listening && !blockListen) 
		{
			listening = true;
			GestureHandler.gestureRecognizedEvent += BasicGesture; 
			TapHandler.gestureRecognizedEvent += BasicTapHandler;

            TiltController.TiltedEvent += TiltHandler;
            TiltController.ShakingStartedEvent += ShakeStartHandler;
            TiltController.ShakingEndedEvent += ShakeEndHandler;

            LongPressHandler.gestureRecognizedEvent += LongPressEventHandler;
		}
	}
	
	/// <summary>
	/// Unsubscribes the same handlers; repeated calls do nothing.
	/// </summary>
	public void removeListeners()
	{
		if (listening) 
		{
			listening = false;
			GestureHandler.gestureRecognizedEvent -= BasicGesture; 
			TapHandler.gestureRecognizedEvent -= BasicTapHandler;

            TiltController.TiltedEvent -= TiltHandler;
            TiltController.ShakingStartedEvent -= ShakeStartHandler;
            TiltController.ShakingEndedEvent -= ShakeEndHandler;

            LongPressHandler.gestureRecognizedEvent -= LongPressEventHandler;
        }
	}

    /// <summary>
    /// Saves the current mask first so RestoreInteractionMap can bring it back, then clears it in
    /// memory only. A second call before restoring saves the already-cleared mask.
    /// </summary>
    public void SuspendAllInteractions()
    {
        PlayerPrefs.SetInt(INTERACTIONS_MAP, (int)AllowedInteractions);
        AllowedInteractions = Interaction.None;

    }

    /// <summary>
    /// Narrows the mask to the one interaction while the previous mask stays saved; the narrowed
    /// mask itself is not saved.
    /// </summary>
    public void SetOnlyInteraction(Interaction interaction)
    {
        SuspendAllInteractions();
        AllowedInteractions |= interaction;
    }

    /// <summary>
    /// Each disable raises the count and drops the listeners at once, whatever the count was.
    /// </summary>
    private void onDisableInteraction()
    {

        disableCounts++;
        blockListen = true;
        removeListeners();
    }

    /// <summary>
    /// Listening resumes only when every disable is matched. Example: two disables and one enable
    /// leave the count at 1 and the handlers off; extra enables clamp the count back to 0.
    /// </summary>
    private void onEnableInteraction()
    {
        disableCounts--;
        if (disableCounts <= 0)
        {
            disableCounts = 0;
            blockListen = false;
            addListeners();

        }

    }

    /// <summary>
    /// Sums the enum values rather than OR-ing them; the result is held in memory only and not
    /// saved.
    /// </summary>
    public void SetAllInteractionsAllowable()
    {
        AllowedInteractions = (Interaction)Enum.GetValues(typeof(Interaction)).Cast<int>().Sum(); 
    }

    #endregion

    #region Gesture/Gyro Gesture Handler

    /// <summary>
    /// Restarts the wait on each shake start, cancelling any pending shake or dance-end timer.
    /// </summary>
    void ShakeStartHandler()
    {
        if (ShakeCoroutine != null)
            StopCoroutine(ShakeCoroutine);

        ShakeCoroutine = ShakeWaitTimer();
        StartCoroutine(ShakeCoroutine);
        
    }

    /// <summary>
    /// Fires only if shaking is neither ended nor restarted within ShakeTimeThreshold seconds. The
    /// broadcast follows whether or not Shake is allowed.
    /// </summary>
    IEnumerator ShakeWaitTimer()
    {
        yield return new UnityEngine.WaitForSeconds(ShakeTimeThreshold);
        if (IsInteractionAllowed(Interaction.Shake))
        {
            monsterAvatarController.MonsterAnimator.SetTrigger("Shake");
        }

        OnGenericInteraction(Interaction.Shake);
    }

    /// <summary>
    /// Cancels the pending Shake trigger, so a shake shorter than the threshold never fires it, and
    /// starts the dance-end timer instead.
    /// </summary>
    void ShakeEndHandler()
    {
        if (ShakeCoroutine != null)
            StopCoroutine(ShakeCoroutine);

       
        ShakeCoroutine = DanceEndTimer(ShakeTimeThreshold);
        StartCoroutine(ShakeCoroutine);
    }

    /// <summary>
    /// After the delay, sets ShakeVal to 0.25 only once a monster has spawned.
    /// </summary>
    IEnumerator DanceEndTimer(float time)
    {
        yield return new UnityEngine.WaitForSeconds(time);

        if (monsterReady)
        {
            monsterAvatarController.MonsterAnimator.SetFloat("ShakeVal", 0.25f);
        }

    }

    #endregion

    #region TK Gesture Recognizers

    /// <summary>
    /// Center becomes TiltBack, or SnapBack when the previous event was forward and came under 500
    /// ms earlier. Example: forward at 10.0 s and center at 10.3 s gives 300 ms, so SnapBack. A
    /// back tilt maps to None and is not broadcast.
    /// </summary>
    void TiltHandler(object sender, TiltControllerEventArgs e)
    {
        Interaction interaction = Interaction.None;
        // Measured before any branch updates LastTiltTime, so it is the gap since the previous
        // forward, left or right tilt.
        float timeSinceLastTilt = Time.time - LastTiltTime;
        switch (e.Direction)
        {
            case TiltController.TiltDirection.forward:
                LastTiltTime = Time.time;
                interaction = Interaction.TiltForward;
                break;
            case TiltController.TiltDirection.back:
                break;
            case TiltController.TiltDirection.left:
                LastTiltTime = Time.time;
                interaction = Interaction.TiltLeft;
                break;
            case TiltController.TiltDirection.right:
                LastTiltTime = Time.time;
                interaction = Interaction.TiltRight;
                break;
            case TiltController.TiltDirection.center:
                interaction = Interaction.TiltBack;
                if (LastTiltDirection == TiltController.TiltDirection.forward 
                    && timeSinceLastTilt * 1000f < SnapTimeToleranceInMS)
                {
                    Debug.Log("Snapback! ");
                    interaction = Interaction.SnapBack;
                }

                break;

        }

        // Recorded for every direction, so a back or sideways tilt in between breaks a SnapBack.
        LastTiltDirection = e.Direction;

        if (IsInteractionAllowed(interaction))
        {
            // The enum name is the trigger name, e.g. TiltLeft or SnapBack.
            string animTrigger = interaction.ToString();
            monsterAvatarController.MonsterAnimator.SetTrigger(animTrigger);
        }

        if (interaction != Interaction.None)
        {
            OnGenericInteraction(interaction);
        }
    }


    /// <summary>
    /// No pointer-over-UI check is made for long presses.
    /// </summary>
    void LongPressEventHandler(TKLongPressRecognizer r)
    {
        if (IsInteractionAllowed(Interaction.LongPress))
        {
            monsterAvatarController.MonsterAnimator.SetTrigger("LongPress");
        }

        OnGenericInteraction(Interaction.LongPress);
    }

    /// <summary>
    /// Swipes over a UI element are ignored. Each direction maps to the flag of the same name, and
    /// that name is also the trigger. A direction outside the eight cases stays None and is not
    /// broadcast.
    /// </summary>
    void BasicGesture(TKSwipeRecognizer r)
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }
        
		Interaction interaction = Interaction.None;

		switch(r.completedSwipeDirection)
		{
		case TKSwipeDirection.Up:
			interaction = Interaction.SwipeUp;
			break;
		case TKSwipeDirection.Down:
			interaction = Interaction.SwipeDown;

            // Swipe down also records amoeba analytics, but only when SwipeDown is allowed.
            if (IsInteractionAllowed(Interaction.SwipeDown))
            {
                SwipeDownAction();
            }
			break;
		case TKSwipeDirection.Left:
			interaction = Interaction.SwipeLeft;
			break;
		case TKSwipeDirection.Right:
			interaction = Interaction.SwipeRight;
			break;
		case TKSwipeDirection.UpLeft:
			interaction = Interaction.SwipeUpLeft;
			break;
		case TKSwipeDirection.UpRight:
			interaction = Interaction.SwipeUpRight;
			break;
		case TKSwipeDirection.DownLeft:
			interaction = Interaction.SwipeDownLeft;
			break;
		case TKSwipeDirection.DownRight:
			interaction = Interaction.SwipeDownRight;
			break;
		}

        if (IsInteractionAllowed(interaction))
        {
            string animTrigger = interaction.ToString();
            monsterAvatarController.MonsterAnimator.SetTrigger(animTrigger);
        }

        if (interaction != Interaction.None)
        {
            OnGenericInteraction(interaction);
        }
    }

    /// <summary>
    /// For an AMOEBA monster, sends an analytics event on each swipe down. The PlayerPrefs key
    /// marks the first one, so amoeba_first_swipe_down goes out only while that key is absent.
    /// </summary>
    void SwipeDownAction()
    {
        if (UserModel.CurrentUser.Monster.Model == EvolutionController.MonsterModel.AMOEBA)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("type", "swipe_down");
            Mixpanel.SendEvent("amoeba_interaction", param);

            if (!PlayerPrefs.HasKey("AmoebaSwipeDown"))
            {
                PlayerPrefs.SetString("AmoebaSwipeDown", DateTime.Now.ToString());
                Dictionary<string, object> param2 = new Dictionary<string, object>();
                param2.Add("amoeba_first_swipe_down", DateTime.Now);
                Mixpanel.SendEvent("amoeba_first_swipe_down", param2);
            }
        }

    }
    
    /// <summary>
    /// A tap starts as Tap and is narrowed by what a ray from the tap point hits on the
    /// monsterHitBoxes layer within 20 units. Eye and body hits become EyePoke and BellyPoke with
    /// their own triggers, apples are told they were clicked, and other hits and misses stay Tap.
    /// The result is never None, so it is always broadcast.
    /// </summary>
    void BasicTapHandler(TKTapRecognizer r)
    {
		Interaction interaction = Interaction.Tap;

        // Pointer id 0 is the first touch, so a tap landing on UI under that touch is dropped.
        if (EventSystem.current.IsPointerOverGameObject(0))
		{
			return;
		}

        Vector2 tapPoint = r.touchLocation();

        var monsterMask = LayerMask.GetMask("monsterHitBoxes");
        Ray monsterRay = Camera.main.ScreenPointToRay(new Vector3(tapPoint.x, tapPoint.y, 0f));

        RaycastHit monsterHit = new RaycastHit();

        if (Physics.Raycast(monsterRay, out monsterHit, 20f, monsterMask))
        {
            switch (monsterHit.collider.tag)
            {
                case "eye":
                    interaction = Interaction.EyePoke;
                    if (IsInteractionAllowed(Interaction.EyePoke))
                    {
                        monsterAvatarController.MonsterAnimator.SetTrigger("PokeEye");
                    }
                    break;
                case "body":
                    interaction = Interaction.BellyPoke;
                    if (IsInteractionAllowed(Interaction.BellyPoke))
                    {
                        monsterAvatarController.MonsterAnimator.SetTrigger("Poke");
                    }
                    break;
                case "monsterPart":

                    break;
                case "apple":
                    ApplePickupScript apple = monsterHit.collider.gameObject.GetComponent<ApplePickupScript>();
                    if (apple != null)
                    {
                        apple.Clicked();
                    }

                    break;
                default:

                    break;
            }

            // Amoeba analytics fire for any hit on the layer, apples included, and the first poke
            // is recorded once, as in SwipeDownAction.
            if (UserModel.CurrentUser.Monster.Model == EvolutionController.MonsterModel.AMOEBA)
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("type", "poke");
                Mixpanel.SendEvent("amoeba_interaction", param);

                if (!PlayerPrefs.HasKey("AmoebaPoke"))
                {
                    PlayerPrefs.SetString("AmoebaPoke", DateTime.Now.ToString());
                    Dictionary<string, object> param2 = new Dictionary<string, object>();
                    param2.Add("amoeba_first_poke", DateTime.Now);
                    Mixpanel.SendEvent("amoeba_first_poke", param2);
                }
            }
        }

        if (interaction != Interaction.None)
        {
            OnGenericInteraction(interaction);
        }
    }
    #endregion

    /// <summary>
    /// These pass-throughs let other code drive the monster's Animator directly, without going
    /// through the allowed mask.
    /// </summary>
    public void SetMechanimFloatValue(string valName, float value)
    {
        monsterAvatarController.MonsterAnimator.SetFloat(valName, value);
    }

    public void SetMechanimTrigger(string triggerName)
    {
        monsterAvatarController.MonsterAnimator.SetTrigger(triggerName);
    }

    public void SetMechanimBool(string boolName, bool value)
    {
        monsterAvatarController.MonsterAnimator.SetBool(boolName, value);
    }

}
