/*
 * Holds the data shared by every tutorial state: the current checkpoint and scene objects looked
 * up once, when the context is built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31.StateKit;

public class TutorialContext
{
	public enum TutorialCheckpoint
	{
		TutorialStart = 0,
		HasNamedMonster,
		ShownMap,
		TrackerConnected,
		TutorialComplete,
	}
	/// <summary>
	/// Each name must be unique, since Add below throws on a repeated key.
	/// </summary>
	public readonly string[] UIElements = new string[] { "StepMeterButton", "MainMapButton", "MainButtonBar", "MainMoreButton", "AppleButton" };

	public TutorialCheckpoint CurrentCheckpoint;
	public DialogController Dialog;
	public Animator MonsterAnimator;
	public EvolutionController MonsterEvolutionController;
	public Dictionary<string, GameObject> MainScreenUIElements;

	/// <summary>
	/// Must be constructed while these objects exist and are active, because GameObject.Find skips
	/// inactive objects and these lookups happen only here.
	/// </summary>
	public TutorialContext()
	{
		Dialog = GameObject.Find("DialogCanvas").GetComponent<DialogController>();
		MonsterAnimator = GameObject.Find("monster").GetComponent<MonsterMoodController>().animator;
		MonsterEvolutionController = UnityEngine.Object.FindObjectOfType<EvolutionController>();
		MainScreenUIElements = new Dictionary<string, GameObject>();
		foreach(string uiElement in UIElements)
		{
			// A missing button is stored as a null value, and later loops over this dictionary
			// will fail when they reach it.
			MainScreenUIElements.Add(uiElement, GameObject.Find(uiElement));
		}
	}
}
