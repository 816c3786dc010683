using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main scene's objects, made in code since no scene file is here: what Unity would load first.
/// </summary>
public static partial class MainScene
{
	/// <summary>
	/// Starts the local stand-ins of the servers the game names and points their hosts at them.
	/// </summary>
	public static IDisposable StartServers()
	{
		Stubs.StatusServer status = new Stubs.StatusServer();
		Stubs.HostMap.Set("status.dev.app.example", status.HostAndPort);
		Stubs.HostMap.Set("status.app.example", status.HostAndPort);
		return status;
	}

	public static void Build()
	{
		Engine.SceneLoader = LoadScene;

		GameObject root = new GameObject("Main");
		root.AddComponent<SharedMonoBehavior>();
		root.AddComponent<ParseExtraInitialization>();
		root.AddComponent<ParseCloudController>();
		root.AddComponent<HMMixpanel>();
		root.AddComponent<LocalData>();
		root.AddComponent<HMStateMachine>();
		// Listening for the tutorial's end before IntroController reports it for a returning player.
		root.AddComponent<MonsterIslandController>();
		root.AddComponent<IntroController>();
		BuildWatch();
		BuildJourney();
		BuildDialogs();
		BuildRewards();
		BuildMonster();
		BuildMiniGames();
		BuildTutorial();
		BuildPods();

		// The login screen covers the game until the app is initialized; its buttons sign in with
		// Facebook or try the anonymous sign-in again.
		GameObject login = new GameObject("LoginScreen");
		login.AddComponent<LoginScreenVisibility>().ShowMenu();
		LoginButtons buttons = login.AddComponent<LoginButtons>();
		Part(login, "FacebookButton", typeof(Button)).GetComponent<Button>().onClick.AddListener(buttons.OnFacebookButtonClicked);
		Part(login, "AnonymousLoginButton", typeof(Button)).GetComponent<Button>().onClick.AddListener(buttons.OnAnonymousLoginClicked);
		BuildTrackers();
	}

	/// <summary>
	/// Sets a private [SerializeField] field as the scene's inspector would.
	/// </summary>
	public static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	private static void LoadScene(string sceneName)
	{
		Debug.Log("Loading scene " + sceneName);
		if (sceneName == "Tutorial") LoadTutorial();
	}
}
