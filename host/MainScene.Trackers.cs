using UnityEngine;
using UnityEngine.UI;

public static partial class MainScene
{
	/// <summary>
	/// The tracker menu (ServiceSelectorPopup on a WidgetVisibility panel, its default and advanced
	/// toggle groups) and the service row prefab it copies: a Toggle whose onValueChanged calls
	/// HealthServiceToggle.SelectionChanged, with its Name and Icon.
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
		menu.SetActive(true);
	}

	static GameObject TrackerMenuPart(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}
}
