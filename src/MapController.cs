using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MapController : MenuVisibility
{
    protected override void Start()
    {
        // Anonymous handlers cannot be unsubscribed, so they outlive this object if it is
        // destroyed.
        SA_Singleton<UIEvents>.instance.MapButtonClicked += delegate(object sender, EventArgs e) {

            // freeze all monster life events for the duration of the fly
            LifeEventManager.SuspendLifeEvents();

            ShowMenu();
        };

        SA_Singleton<UIEvents>.instance.MonsterButtonClicked += delegate(object sender, EventArgs e) {
            
            // unfreeze all monster life events and resume time skip
            LifeEventManager.ResumeLifeEvents();

            HideMenu();
        };
    }

    public void OnMapScrolled()
    {
        // Reports each scroll as an analytics event.
        Mixpanel.SendEvent("map_interaction", new Dictionary<string, object>() {{ "interaction", "scroll" }});
    }

    public void OnMapClicked()
    {
        Mixpanel.SendEvent("map_interaction", new Dictionary<string, object> () { {"interaction", "click"}});
    }
}
