/*
 * A popup that lists step-tracking services as toggles. Awake makes the global tracker button show
 * the popup unless a tracking service is already logged in, hides the popup when a service
 * registers, and builds the list once. The platform's default service goes in DefaultToggleGroup
 * and all others in AdvancedToggleGroup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ServiceSelectorPopup : MonoBehaviour
{
    public GameObject ServiceButtonPrefab;
    public ToggleGroup DefaultToggleGroup;
    public ToggleGroup AdvancedToggleGroup;

    private WidgetVisibility trackerMenuVisibility;

    void Awake()
    {
        trackerMenuVisibility = GetComponent<WidgetVisibility>();
        SA_Singleton<UIEvents>.instance.StepTrackerButtonClicked += (object sender, EventArgs e) => {
            // No tracking service at all counts as not logged in, so the popup shows.
            bool loggedIn = false;
            if(TrackingServiceController.TrackingService != null)
            {
                loggedIn = TrackingServiceController.TrackingService.IsLoggedIn();
            }

            if(!loggedIn)
            {
                trackerMenuVisibility.Show();
            }
        };

        TrackingServiceController.OnDataTrackingServiceRegistered += trackerMenuVisibility.Hide;

        PopulateMenu();
    }

    private void PopulateMenu()
    {
        List<string> availableTrackers = DataControllerRegistry.GetAvailableServices();

        // iOS uses "Health App" and every other platform "Google Fit", compared against the
        // registry's service IDs.
        string defaultService = Application.platform == RuntimePlatform.IPhonePlayer ? "Health App" : "Google Fit";

        // An empty service list adds no buttons.
        if (availableTrackers.Count > 0)
        {
            ToggleGroup trackerGroup = AdvancedToggleGroup;

            foreach (string trackerId in availableTrackers)
            {
                if (trackerId == defaultService)
                {
                    trackerGroup = DefaultToggleGroup;
                }
                else
                {
                    trackerGroup = AdvancedToggleGroup;
                }

                GameObject serviceButton = GameObject.Instantiate(ServiceButtonPrefab);
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position.
                serviceButton.transform.SetParent(trackerGroup.transform, false);

                HealthServiceToggle serviceToggle = serviceButton.GetComponent<HealthServiceToggle>();
                // Assigning the group lets a ToggleGroup keep at most one toggle on among its
                // members.
                serviceToggle.ServiceToggle.group = trackerGroup;
                serviceToggle.Name.text = DataControllerRegistry.GetName(trackerId);
                serviceToggle.Icon.sprite = DataControllerRegistry.GetIcon(trackerId);
            }
        }
    }

    public void OnTrackerMenuDismissClicked()
    {
        // Forwards the dismiss click to the shared UI events object.
        SA_Singleton<UIEvents>.instance.OnTrackerMenuDismissClicked();
    }
}
