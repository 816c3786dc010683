/*
 * Handles a health data service toggle. Turning it on raises the HealthKit prompt for the "Health
 * App" entry and a data-tracking request named after the label for any other entry; turning it off
 * does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthServiceToggle : MonoBehaviour
{
    public Toggle ServiceToggle;

    public Text Name;

    public Image Icon;

    public void SelectionChanged(bool selected)
    {
        if (selected)
        {
            // An exact, case-sensitive match on the label text.
            if (Name.text == "Health App")
            {
                UIEvents.instance.OnHealthKitPromptClicked();
            }
            else
            {
                DataTrackingArgs dataTrackingArgs = new DataTrackingArgs();
                dataTrackingArgs.DataServiceName = Name.text;
                UIEvents.instance.OnDataTrackingButtonClicked(dataTrackingArgs);
            }
        }
    }
}
