/*
 * Shows only the balloon for the current world with its time to the next world, and hides all
 * others. When the world index is past the array, every balloon is hidden.
 */
using UnityEngine;

public class ETABalloonView : MonoBehaviour
{
    [SerializeField] private ETABalloon[] etaBalloons;

    void Start()
    {
        JourneyController.JourneyUpdated += JourneyUpdated;
    }

    void OnDestroy()
    {
        JourneyController.JourneyUpdated -= JourneyUpdated;
    }

    void JourneyUpdated(object sender, JourneyUpdatedEventArgs e)
    {
        if(e.CurrentWorld < etaBalloons.Length)
        {
            for(int i = 0; i < etaBalloons.Length; i++)
            {
                if(i == e.CurrentWorld)
                {
                    var balloon = etaBalloons[i];
                    balloon.gameObject.SetActive(true);

                    var timeToNextWorld = e.CurrentETAToNextWorld;
                    string label = string.Empty;

                    // Whole days are rounded up when more than 12 hours remain: 1 day 13 hours
                    // shows "2 days", and 0 days 13 hours shows "1 day".
                    int days = (int)timeToNextWorld.TotalDays + (timeToNextWorld.Hours > 12 ? 1 : 0);

                    // Under half a day, only the Hours component is shown, so 5 hours 40 minutes
                    // reads "5 hours".
                    label = days > 0 ?
                        string.Format("{0} {1}", days, days > 1 ? "days" : "day") :
                        string.Format("{0} {1}", timeToNextWorld.Hours, timeToNextWorld.Hours > 1 ? "hours" : "hour");

                    balloon.Label.text = label;
                }
                else
                {
                    etaBalloons[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            foreach(var balloon in etaBalloons)
            {
                balloon.gameObject.SetActive(false);
            }
        }
    }
}
