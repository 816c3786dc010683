/*
 * Shows the current tracking service's connection state. Each frame it asks IsLoggedIn and shows
 * the badge when connected, or the connect button and border when not, and a click on the button
 * starts that service's Login. While no service is set, nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class LifeLogButtonScript : MonoBehaviour 
{
    public Image BadgeImage;
    public Image BorderImage;
    public Button ConnectButton;

    // Use this for initialization
    void Start ()
    {

    }

    void Update()
    {
        if (TrackingServiceController.TrackingService != null)
        {
            if (TrackingServiceController.TrackingService.IsLoggedIn())
            {
                SetConnectedState();
            }
            else
            {
                SetUnConnectedState();
            }
        }
    }

    public void OnConnectButtonClicked()
    {
        if(TrackingServiceController.TrackingService != null)
        { 
            TrackingServiceController.TrackingService.Login();
        }
    }

    private void SetConnectedState()
    {
        ConnectButton.gameObject.SetActive(false);
        BorderImage.enabled = false;
        BadgeImage.enabled = true;
    }

    private void SetUnConnectedState()
    {
        ConnectButton.gameObject.SetActive(true);
        BorderImage.enabled = true;
        BadgeImage.enabled = false;
    }
}
