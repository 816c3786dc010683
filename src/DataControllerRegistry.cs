/*
 * Keeps a static table of data-tracking services keyed by display name. Each entry holds an icon
 * resource name, a controller type name and a display name. Some entries also hold the
 * RuntimePlatform they are offered on. GetAvailableServices picks the keys to list for the current
 * build and platform. GetTrackingService turns a chosen key into a new controller instance through
 * a switch. GetIcon and GetName read the icon and name fields of an entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class DataControllerRegistry {

    /// <summary>
    /// Each value is a Dictionary&lt;string, object&gt;, which the methods below read with an "as"
    /// cast. An entry without a "platform" key is offered on every platform.
    /// </summary>
    private static readonly Dictionary<string, object> _registry = new Dictionary<string, object> {
        {
			"Test Steps",
			new Dictionary<string, object> {
				{ "icon", "TestIcon" },
				{ "type", "TestApiController" },
				{ "name", "Test Steps" }

			}
		},
		{
			"Fitbit",
			new Dictionary<string, object> {
				{ "icon", "FitBitIcon" },
				{ "type", "FitBitApiController" },
				{ "name", "Fitbit" }

			}
		},
		{
			"Jawbone",
			new Dictionary<string, object> {
				{ "icon", "JawboneIcon" },
				{ "type", "JawboneApiController" },
				{ "name", "Jawbone" }

			}
		},
		{
			"Health App",
			new Dictionary<string, object> {
				{ "icon", "HealthAppIcon" },
				{ "type", "HealthKitApiController" },
				{ "name", "Health App" },
				{ "platform", RuntimePlatform.IPhonePlayer }

			}
		},
		{
			"LifeLog",
			new Dictionary<string, object> {
				{ "icon", "LifelogIcon" },
				{ "type", "LifeLogAPIController" },
				{ "name", "LifeLog" },
				{ "platform", RuntimePlatform.Android }

			}
		},
		{
			"Google Fit",
			new Dictionary<string, object> {
				{ "icon", "GoogleFitIcon" },
				{ "type", "GoogleFitApiController" },
				{ "name", "Google Fit" },
				{ "platform", RuntimePlatform.Android }

			}
		}
	};

	/// <summary>
	/// Each call builds a new controller instance. A name missing from the table logs an error and
	/// returns null.
	/// </summary>
	public static BaseDataController GetTrackingService(string serviceName) {

		BaseDataController dataController = null;

		if (_registry.ContainsKey (serviceName)) {
			switch (serviceName) {
			case "LifeLog":
				dataController = new LifeLogAPIController ();
				break;
			case "Google Fit":
				dataController = new GoogleFitApiController ();
				break;
			case "Fitbit":
				dataController = new FitBitApiController ();
				break;
			case "Jawbone":
				dataController = new JawboneApiController ();
				break;
			case "Test Steps":
				dataController = new TestApiController ();
				break;

			}

		} else {

			Debug.LogError ("Tried to initialize invalid data tracking service: " + serviceName);
			return null;

		}

		return dataController;
	}

	/// <summary>
	/// Example: on Android in a non-debug build the list holds Fitbit, Jawbone, LifeLog and Google
	/// Fit, but not Health App or Test Steps.
	/// </summary>
	public static List<string> GetAvailableServices() {

		List<string> tracking_services = new List<string> ();

		foreach (KeyValuePair<string, object> entry in _registry) {

			var _details = entry.Value as Dictionary<string, object>;

			// The test entry is listed only in development builds.
			if (entry.Key == "Test Steps" && !Debug.isDebugBuild) {
				continue;
			}

			if (_details.ContainsKey ("platform")) {
				
                // The platform is stored as a boxed enum, so this cast unboxes it.
                RuntimePlatform trackerPlatform = (RuntimePlatform)_details["platform"];

				if (trackerPlatform == Application.platform) {
					tracking_services.Add (entry.Key);
				}
			} else {
				tracking_services.Add (entry.Key);
			}
		}

		return tracking_services;
	}

	/// <summary>
	/// Loads the sprite from Resources on every call. Returns null for an unknown service name or
	/// when no sprite has that resource name.
	/// </summary>
	public static Sprite GetIcon(string serviceName) {

		Sprite icon = null;

		if (_registry.ContainsKey (serviceName)) {

			var _details = _registry [serviceName] as Dictionary<string, object>;
			icon = Resources.Load<Sprite> (_details ["icon"] as string);
		}

		return icon;
	}

	/// <summary>
	/// An unknown service name gives an empty string, not null.
	/// </summary>
	public static string GetName(string serviceName) {

		string name = string.Empty;

		if (_registry.ContainsKey (serviceName)) {

			var _details = _registry [serviceName] as Dictionary<string, object>;

			name = _details ["name"] as string;

		}

		return name;
	}
	
}
