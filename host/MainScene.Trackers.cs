using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene
{
	/// <summary>
	/// The tracker menu (ServiceSelectorPopup on a WidgetVisibility panel, its default and advanced
	/// toggle groups, its dismiss button) and the service row prefab it copies: a Toggle whose
	/// onValueChanged calls HealthServiceToggle.SelectionChanged, with its Name and Icon. The Health
	/// App's prompt, tapped to go on, and the LifeLog badge with its border and Connect button.
	/// </summary>
	static void BuildTrackers()
	{
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		GameObject row = new GameObject("ServiceButton", typeof(Toggle), typeof(HealthServiceToggle));
		row.transform.SetParent(prefabs.transform, false);
		HealthServiceToggle service = row.GetComponent<HealthServiceToggle>();
		service.ServiceToggle = row.GetComponent<Toggle>();
		service.ServiceToggle.onValueChanged.AddListener(service.SelectionChanged);
		service.Name = TrackerMenuPart(row, "Name").AddComponent<Text>();
		service.Icon = TrackerMenuPart(row, "Icon").AddComponent<Image>();

		GameObject menu = new GameObject("ServiceSelectorPopup");
		menu.SetActive(false);
		menu.AddComponent<WidgetVisibility>().WidgetRect = (RectTransform)menu.transform;
		ServiceSelectorPopup popup = menu.AddComponent<ServiceSelectorPopup>();
		popup.ServiceButtonPrefab = row;
		popup.DefaultToggleGroup = TrackerMenuPart(menu, "DefaultServices").AddComponent<ToggleGroup>();
		popup.AdvancedToggleGroup = TrackerMenuPart(menu, "AdvancedServices").AddComponent<ToggleGroup>();
		WidgetVisibility visibility = menu.GetComponent<WidgetVisibility>();
		visibility.DismissButton = TrackerMenuPart(menu, "DismissButton").AddComponent<Button>();
		visibility.DismissButton.onClick.AddListener(popup.OnTrackerMenuDismissClicked);
		visibility.DismissButton.onClick.AddListener(visibility.Hide);
		menu.SetActive(true);

		HealthKitPromptScript prompt = new GameObject("HealthKitPrompt").AddComponent<HealthKitPromptScript>();
		prompt.gameObject.AddComponent<Button>().onClick.AddListener(prompt.OnClick);

		LifeLogButtonScript lifeLog = new GameObject("LifeLogButton").AddComponent<LifeLogButtonScript>();
		lifeLog.BadgeImage = lifeLog.gameObject.AddComponent<Image>();
		lifeLog.BorderImage = TrackerMenuPart(lifeLog.gameObject, "Border").AddComponent<Image>();
		lifeLog.ConnectButton = TrackerMenuPart(lifeLog.gameObject, "ConnectButton").AddComponent<Button>();
		lifeLog.ConnectButton.onClick.AddListener(lifeLog.OnConnectButtonClicked);
	}

	static GameObject TrackerMenuPart(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}
}
