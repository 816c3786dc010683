/*
 * A static event hub. Nested static classes group public static Action fields by area, and each
 * field starts as an empty anonymous delegate, so a caller can raise any of them without a null
 * check, as long as nobody assigns null. Listeners attach with += and senders invoke the field
 * directly, so neither side needs a reference to the other. A few fields hold shared state instead
 * of events: monstie textures, interface colors, the monster inventory list and the customizer
 * category tables. Every field is public and writable, so assigning with = instead of += silently
 * discards all existing listeners.
 */
using UnityEngine;
using System.Collections;
using System;

public class GlobalDispatcher
{
	#region SHARED MONOBEHAVIOR
	/// <summary>
	/// Mirrors MonoBehaviour callbacks as events for code that is not itself a MonoBehaviour.
	/// Nothing here drives the timing, so the cadence of RepeatEveryMinute and
	/// RepeatEveryTenSeconds is whatever the code that raises them chooses.
	/// </summary>
	public static class SharedMonoBehavior
	{
		/// <summary>
		/// The empty delegate is always present in the invocation list, so invoking Start with no
		/// real subscribers is a harmless no-op rather than a NullReferenceException.
		/// </summary>
		public static Action Start = delegate{};
		public static Action RepeatEveryMinute = delegate{};
		public static Action RepeatEveryTenSeconds = delegate{};
		public static Action Update = delegate{};
		public static Action<bool> OnApplicationFocus = delegate{};
		public static Action OnApplicationQuit = delegate{};
		/// <summary>
		/// Lets non-MonoBehaviour code hand an IEnumerator to whichever listener can actually run
		/// it; if no listener is attached, the enumerator is simply dropped.
		/// </summary>
		public static Action<IEnumerator> StartCoroutine = delegate{};
		public static Action<IEnumerator> StopCoroutine = delegate{};
	}
	#endregion
	
	#region UI
	#region GLOBAL UI
	/// <summary>
	/// The closing brace of this class sits after customizer, so mainScreenButtons, intro,
	/// bubbleSystem and customizer are nested here and are reached as
	/// GlobalDispatcher.ui.mainScreenButtons and so on.
	/// </summary>
	public static class ui
	{
		public static class global
		{
			public static Action disableUi = delegate{};
			public static Action enableUi = delegate{};
		}
		
		#region FEEDBACK PANEL
		public static class feedbackPanel
		{
			public static Action show = delegate{};
			public static Action hide = delegate{};
			public static Action onHidden = delegate{};
		}
		#endregion
		
		#region DIALOG
		public static class dialog
		{
			public static Action<BubbleMessageObject> showGenericDialog = delegate{};
			public static Action hideStickyGenericDialog = delegate{};
			public static Action stopShowingGenericDialogs = delegate{};
			public static Action allowGenericDialogs = delegate{};
		}
		#endregion Dialog
		
		#region MONSTIE
		/// <summary>
		/// Besides the synchOverlay event, this class shares texture state between the photo and
		/// share features, which both read and write these static fields.
		/// </summary>
		public static class monstie
		{
			public static Action synchOverlay = delegate{};
			/// <summary>
			/// Defaults to true; nothing in this class changes it, so any other value must be set
			/// by a caller.
			/// </summary>
			public static bool supportsAlpha = true;
			/// <summary>
			/// These three textures start as null and are never allocated here, so readers must
			/// handle null until some listener assigns them.
			/// </summary>
			public static Texture2D overlayTexture;
			public static RenderTexture renderTexture;
			public static Texture2D compositeTexture;
			
			#region PHOTO
			public static class photo
			{
				public static Action show = delegate{};
				public static Action hide = delegate{};
				public static Action<bool> onHidden = delegate{};
				public static Action<int, int> doSnap = delegate{};
				public static Action<int, int> doLiveRender = delegate{};
				public static Action stopLiveRender = delegate{};
				public static Action<Transform, Transform> doUiSnapshot = delegate{};
				public static Action uiSnapshotDone = delegate{};
			}
			#endregion
			
			#region SHARE
			public static class share
			{
				public static Action show = delegate{};
				public static Action hide = delegate{};
				public static Action<bool> onHidden = delegate{};
				public static Action<string> setMessage = delegate{};		
			}
			#endregion
		}
		#endregion Monstie	
	#endregion Global UI
	
	#region MAIN SCREEN UI
	public static class mainScreenButtons
	{
		public static Action hide = delegate{};
		public static Action show = delegate{};
		
		#region CENTER BUTTON
		public static class centerButton
		{
			public static Action show = delegate{};
			public static Action hide = delegate{};
			public static Action onButtonClicked = delegate{};
			
			/// <summary>
			/// Components are written in 0–255 and divided by 255 to give the 0–1 floats Color
			/// expects. For example, 50/255 ≈ 0.196. The three-argument constructor leaves alpha at
			/// 1.
			/// </summary>
			public static Color blueRingColor = new Color(50.0f / 255.0f, 172.0f / 255.0f, 215.0f / 255.0f);
			public static Color greenRingColor = new Color(0.0f / 255.0f, 146.0f / 255.0f, 69.0f / 255.0f);
			public static Color yellowRingColor = new Color(237.0f / 255.0f, 178.0f / 255.0f, 100.0f / 255.0f);
			public static Color redRingColor = new Color(232.0f / 255.0f, 79.0f / 255.0f, 91.0f / 255.0f);
			
			/// <summary>
			/// Holds the same values as blueRingColor but is a separate field, and Color is a
			/// struct, so changing one does not change the other.
			/// </summary>
			public static Color interfaceBlue = new Color(50.0f / 255.0f, 172.0f / 255.0f, 215.0f / 255.0f);
			public static Color secondaryInterfaceBlue = new Color(132.0f / 255.0f, 205.0f / 255.0f, 225.0f / 255.0f);

			public static Color interfaceGreen = new Color(162.0f / 255.0f, 207.0f / 255.0f, 104.0f / 255.0f);
			public static Color secondaryInterfaceGreen = new Color(204.0f / 255.0f, 228.0f / 255.0f, 179.0f / 255.0f);
			
			public static Color interfaceGray = new Color(201.0f / 255.0f, 201.0f / 255.0f, 201.0f / 255.0f);
			public static Color secondaryInterfaceGray = new Color(225.0f / 255.0f, 225.0f / 255.0f, 225.0f / 255.0f);
		}
		#endregion CENTER BUTTON
		
		#region RIGHT BUTTON
		public static class rightButton
		{
			public static Action show = delegate{};
			public static Action hide = delegate{};
			public static Action onButtonClicked = delegate{};
		}
		#endregion RIGHT BUTTON
		
		#region LEFT BUTTON
		public static class leftButton
		{
			public static Action show = delegate{};
			public static Action hide = delegate{};
			public static Action onButtonClicked = delegate{};
			public static Action refreshButton = delegate{};
			/// <summary>
			/// Carries an integer to the left button's counter; what the value means is left to the
			/// subscriber.
			/// </summary>
			public static Action<int> addLeftButtonCounter = delegate{};
		}
		#endregion
		
		#region FEEDBACK BUTTON
		public static class feedbackButton
		{
			public static Action show = delegate{};
			public static Action hide = delegate{};
			public static Action onButtonClicked = delegate{};
			public static Action refreshButton = delegate{};
		}
		#endregion FEEDBACK BUTTON
	}
	#endregion MAIN SCREEN UI
	
	#region INTRO SCREEN UI
	public static class intro
	{
		public static Action onMonsterIslandLoaded = delegate{};
		public static Action onTutorialFinished = delegate{};
	
		public static class loadingScreen
		{
			public static Action showFacebookButton = delegate{};
			public static Action showSkipLoginButton = delegate{};
			public static Action show = delegate{};
			public static Action hide = delegate{};
			public static Action<bool> onHidden = delegate{};
		}
	}
	#endregion INTRO SCREEN UI
	
	#region BUBBLE SYSTEM
	public static class bubbleSystem
	{
		public static Action<GameObject> onBubblePopAnimEnd = delegate{};
		public static Action<int> awardAppleBubbles = delegate{};
		public static Action<int> onAwardBubbles = delegate{};
		/// <summary>
		/// Array form of onAwardBubbles. Listeners of one are not notified by the other, so a
		/// sender must raise whichever form its subscribers expect.
		/// </summary>
		public static Action<int[]> onAwardBubblesArray = delegate{};
		public static Action<int, Vector3> showCoinAward = delegate{};
		public static Action<int, Vector3> showAppleAward = delegate{};
		public static Action<string, int, int> doMonsterReward = delegate{};
		public static Action showCoinCounter = delegate{};
		public static Action noBubblesRemain = delegate{};
	}
	#endregion BUBBLE SYSTEM
	
	#region CUSTOMIZER UI
	public static class customizer
	{
		public static Action show = delegate{};
		public static Action hide = delegate{};
		public static Action<string> onHidden = delegate{};
		
		public static Action onSwipedDown = delegate{};
		
		#region GOODIES
		public static class goodies
		{
			public static Action<string> onGoodiePicked = delegate{};
			public static Action onRefreshGoodies = delegate{};
			public static Action onGoodiesTabPicked	= delegate{};
		}
		#endregion GOODIES
		
		#region FEEDBACK BUTTON
		public static class feedbackButton
		{
			public static Action onfeedbackPicked = delegate{};
		}
		#endregion FEEDBACK BUTTON
		
		#region CATEGORIES
		public static class categories
		{
			public static Action<string> onCategoryPicked = delegate{};
			public static Action refreshCategories	= delegate{};
			public static Action onCategoryTabPicked = delegate{};
		}
		#endregion CATEGORIES
		
		#region ITEMS
		public static class items
		{
			public static Action<ParseMonsterAsset> onItemPicked = delegate{};
			public static Action<ParseMonsterAsset> onOwnedItemPicked = delegate{};
			public static Action onRefreshItems = delegate{};
		}
		#endregion ITEMS
		
		#region BUY
		public static class buy
		{
			public static Action<ParseMonsterAsset> onBuyButton = delegate{};
		}
		#endregion BUY
	}
	#endregion CUSTOMIZER UI
	}
	#endregion UI
	
	#region PARSE
	public static class parse
	{
		/// <summary>
		/// A single shared, mutable list that starts empty; every reader sees the same instance, so
		/// clearing or replacing it affects all users.
		/// </summary>
		public static System.Collections.Generic.List<MonsterInventoryItem> monsterInventory = new System.Collections.Generic.List<MonsterInventoryItem>();
		
		/// <summary>
		/// Keys must match the strings in customizerCategories exactly; the default comparer is
		/// case-sensitive. Looking up a missing key with the indexer throws KeyNotFoundException,
		/// while TryGetValue does not.
		/// </summary>
		public static System.Collections.Generic.Dictionary<string, string> customizerCategoryToIconName = new System.Collections.Generic.Dictionary<string, string>()
		{
			{"Head Gear","cust_hat"}, 
			{"Eye Wear","cust_glass"},
			{"Eyes","cust_eye"},
			{"Tops","cust_t"},
			{"Bottoms","cust_short"}
		};
		
		/// <summary>
		/// Supplies a fixed category order, which dictionary enumeration does not guarantee. When a
		/// category is added, both this list and the icon map need an entry.
		/// </summary>
		public static System.Collections.Generic.List<string> customizerCategories = new System.Collections.Generic.List<string>()
		{
			{"Head Gear"}, 
			{"Eye Wear"},
			{"Eyes"},
			{"Tops"},
			{"Bottoms"}
		};
		
		#region TO
		public static class to
		{
			public static Action<int, string> doSendFeedback = delegate{};
		}
		#endregion TO
	}
	#endregion PARSE
	
	#region MONSTER
	public static class monster
	{
		#region TO
		/// <summary>
		/// Commands sent to the monster. Each enable/disable or show/hide pair is two separate
		/// events, and no current state is recorded here, so a listener only knows the last command
		/// it received.
		/// </summary>
		public static class to
		{
			public static Action<string> doMonsterAction = delegate{};
			public static Action<Transform> doMonsterPoke = delegate{};
			public static Action<float> doRotateMonster = delegate{};
			public static Action doRefreshParts = delegate{};
			public static Action doRemovePreviewParts = delegate{};
			public static Action hideShadow = delegate{};
			public static Action showShadow = delegate{};
			public static Action disableInteraction = delegate{};
			public static Action enableInteraction = delegate{};
			public static Action disableRotation = delegate{};
			public static Action enableRotation = delegate{};
			public static Action enablePoking = delegate{};
			public static Action disablePoking = delegate{};
			public static Action showHandApple = delegate{};
			public static Action hideHandApple = delegate{};
			public static Action<string> evolutionComplete = delegate{};
			public static Action<bool> AllowEvolution = delegate{};
		}
		#endregion
	}
	#endregion MONSTER
	
	public static class deviceMotion
	{
		/// <summary>
		/// Forwards a TiltController.TiltDirection value; this class does no detection of its own
		/// and relies on another component to raise it.
		/// </summary>
		public static Action<TiltController.TiltDirection> onDeviceTilted = delegate{};
	}
	
	#region LIFELOG
	/// <summary>
	/// Each step of the LifeLog flow is a separate request with no payload and no completion event
	/// here, so any ordering between authenticating and fetching has to be handled by the
	/// listeners.
	/// </summary>
	public static class LifeLog
	{
		public static Action doAuthenticateLifeLog = delegate{};	
		public static Action doFetchLifeLogUserData = delegate{};
		public static Action doFetchLifeLogActivities = delegate{};
	}
	#endregion LIFELOG
	
	#region ENV
	public static class env
	{
		public static Action show = delegate{};
		public static Action hide = delegate{};
	}
	#endregion ENV
}
