using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene
{
	/// <summary>
	/// What the tutorial finds in the main scene: the monster's evolution, the main screen's buttons
	/// (the map, monster, step meter and apple buttons tell UIEvents of their clicks; awarded apples
	/// fly to the apple button), and the tilt sensor.
	/// </summary>
	static void BuildTutorial()
	{
		GameObject.Find("monster").AddComponent<EvolutionController>();
		new GameObject("MainMapButton").AddComponent<Button>().onClick.AddListener(() => UIEvents.instance.OnMapButtonClicked());
		new GameObject("MonsterButton").AddComponent<Button>().onClick.AddListener(() => UIEvents.instance.OnMonsterButtonClicked());
		new GameObject("StepMeterButton").AddComponent<Button>().onClick.AddListener(() => UIEvents.instance.OnStepTrackerButtonClicked());
		new GameObject("MainButtonBar");
		new GameObject("MainMoreButton").AddComponent<MainMoreButton>();
		new GameObject("AppleButton").AddComponent<Button>().onClick.AddListener(() => UIEvents.instance.OnLaunchAppleMiniGame());
		Object.FindObjectOfType<CoinAwardController>().appleTweenEndTarget = (RectTransform)GameObject.Find("AppleButton").transform;
		new GameObject("TiltController").AddComponent<TiltController>();
	}

	/// <summary>
	/// The additive scene "Tutorial": its controller.
	/// </summary>
	static void LoadTutorial()
	{
		new GameObject("Tutorial").AddComponent<TutorialController>();
	}
}
