/*
 * Relays Unity lifecycle callbacks, repeating timers and coroutine requests to
 * GlobalDispatcher.SharedMonoBehavior, so code that has no MonoBehaviour of its own can use them.
 * Awake connects the dispatcher's start and stop coroutine events to this component. Every frame
 * and every focus or quit callback is forwarded, and Start also opens the Branch session.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// GlobalDispatcher consumer. A prefab with this script should be placed on a stack in the main scene.
/// 
/// The functions in this script remain untouched if not added to the GlobalDispatcher.
/// 
///<remarks> Used by some plugins, but can be used in any scenario that requires updates that are
///           independent of the current scene.</remarks>
/// </summary>
public class SharedMonoBehavior : MonoBehaviour {
    void Awake()
    {
        // Hook up functions to the global event dispatcher
        GlobalDispatcher.SharedMonoBehavior.StartCoroutine += new System.Action<IEnumerator>(StartCoroutineWithVoidReturn);
        GlobalDispatcher.SharedMonoBehavior.StopCoroutine += new System.Action<IEnumerator>(StopCoroutineWithVoidReturn);

        // Invoke repeat invokes
        InvokeRepeating("RepeatEveryMinute", 60, 60);
        InvokeRepeating("RepeatEveryTenSeconds", 10, 10);
    }

    /// <summary>
    /// Starts as a no-op, so OpenedURL can call it when nobody has subscribed.
    /// </summary>
    public static System.Action<string> OnOpenURL = new System.Action<string>((a) => { });

    void Start()
    {
        // init Branch
        Branch.initSession(new Branch.BranchCallbackWithParams((Dictionary<string, object> parameters, string error) =>
        {
            // The callback only logs: errors go to the console, and each parameter key is logged
            // with its value.
            if (error != null)
            {
                System.Console.WriteLine("Oh no, something went wrong: " + error);
            }
            else if (parameters.Count > 0)
            {
                foreach (string key in parameters.Keys)
                {
                    Debug.Log(key + ":" + parameters[key]);
                }
                System.Console.WriteLine("Branch initialization completed with the following params: " + parameters.Keys);
            }
        }));

        // If we need to call other things once Start() has finished on instantiation, we do it here
        GlobalDispatcher.SharedMonoBehavior.Start();
    }

    void Update()
    {
        GlobalDispatcher.SharedMonoBehavior.Update();
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if(focusStatus)
        {
            // Referrals are checked only when focus is gained, before the focus change is
            // forwarded.
            GamePodController.CheckReferralFromBranch ();
        }
        GlobalDispatcher.SharedMonoBehavior.OnApplicationFocus(focusStatus);
    }

    void OnApplicationQuit()
    {
        GlobalDispatcher.SharedMonoBehavior.OnApplicationQuit();
    }

    // Hooked up functions from events from the GlobalDispatcher
    void StartCoroutineWithVoidReturn(IEnumerator coroutine)
    {
        StartCoroutine(coroutine);
    }

    void StopCoroutineWithVoidReturn(IEnumerator coroutine)
    {
        StopCoroutine(coroutine);
    }

    void RepeatEveryMinute()
    {
        GlobalDispatcher.SharedMonoBehavior.RepeatEveryMinute();
    }

    void RepeatEveryTenSeconds()
    {
        GlobalDispatcher.SharedMonoBehavior.RepeatEveryTenSeconds();
    }

    /// <summary>
    /// Passes the URL to every handler added to OnOpenURL.
    /// </summary>
    public void OpenedURL(string url)
    {
        OnOpenURL(url);
    }
}
