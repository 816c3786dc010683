/*
 * Base for mini games. Subclasses name the PlayerPrefs keys; the setters write the level, the play
 * count and, if saveState is true, the state, and Awake reads them back. StartGame hides the main
 * menu, blocks monster evolution and suspends life events, and EndGame undoes these and counts the
 * play. Optional JSON data is loaded into MiniGameData.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Parse;

public abstract class MiniGame : MonoBehaviour {

	#region member vars

	public enum GameState {
		NotPlaying,
		PreGame,
		ReadySetGo,
		Playing,
		Paused,
		Resetting,
		Over
	}

	public List<object> MiniGameData;
	public TextAsset MiniGameDataJSON;
	public bool GameEnabled;
	public MenuVisibility UI;
	protected bool Playing = false;
	int _currentLevel;
	int _timesPlayed;
	GameState _currentState;
	/// <summary>
	/// Read in Awake, so these must return usable keys from the start.
	/// </summary>
	public abstract string SAVED_LEVEL	{ get; }
	public abstract string SAVED_STATE	{ get; }
	public abstract string SAVED_PLAYS	{ get; }
	/// <summary>
	/// When false, CurrentState changes are not saved, but Awake still restores any state already
	/// saved.
	/// </summary>
	public abstract bool saveState 		{ get; }

	public GameState CurrentState {
		get {
			return _currentState;
		}
		protected set {
			_currentState = value;
			if (saveState) PlayerPrefs.SetInt(SAVED_STATE, (int)value);
		}
	}

	public int CurrentLevel {
		get {
			return _currentLevel;
		}
		protected set {
			_currentLevel = value;
			PlayerPrefs.SetInt(SAVED_LEVEL, value);
		}
	}

	public int TimesPlayed {
		get {
			return _timesPlayed;
		}

		protected set {
			_timesPlayed = value;
			PlayerPrefs.SetInt(SAVED_PLAYS, value);
		}
	}

	#endregion

	#region init

	void Awake()
	{
		if (MiniGameDataJSON != null) ReadGameData();

		// Backing fields are set directly, so loading does not write values straight back through
		// the setters.
		if (PlayerPrefs.HasKey(SAVED_LEVEL))
			_currentLevel = PlayerPrefs.GetInt(SAVED_LEVEL);
		if (PlayerPrefs.HasKey(SAVED_STATE))
			_currentState = (GameState)PlayerPrefs.GetInt(SAVED_STATE);
		if (PlayerPrefs.HasKey(SAVED_PLAYS))
			_timesPlayed = PlayerPrefs.GetInt (SAVED_PLAYS);
	}

	protected virtual void ReadGameData()
	{
		// Expects a top-level JSON array; any other shape leaves MiniGameData null.
		MiniGameData = Json.Deserialize(MiniGameDataJSON.text) as List<object>;

		if (MiniGameData == null)
		{
			Debug.LogError("JSON data is null.");
			return;
		}
	}

	#endregion
	#region public

	public virtual void StartGame()
	{
		UIEvents.instance.OnMainMenuHidden();
		GlobalDispatcher.monster.to.AllowEvolution(false);
		LifeEventManager.SuspendLifeEvents();
	}

	/// <summary>
	/// TimesPlayed goes up whether or not the game succeeded; an override that skips the base call
	/// also skips the UI and life-event restore.
	/// </summary>
	public virtual void EndGame(bool success)
	{
		TimesPlayed++;
		UIEvents.instance.OnMainMenuShown();
		GlobalDispatcher.monster.to.AllowEvolution(true);
		UIEvents.instance.OnQuitMiniGame();
		LifeEventManager.ResumeLifeEvents();
	}

	#endregion
}
