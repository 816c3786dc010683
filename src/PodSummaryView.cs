/*
 * A summary panel that shows the pod name and members, and hides or shows itself as
 * GamePodController reports a pod ready or deactivated. Awake hooks those static events, and Start
 * covers the case where a pod is already active. Unlike PodDetailView, it gives the current user's
 * slot UserModel.CurrentUser so step counts can display. It disables leftover slots with
 * DisablePlayer rather than clearing their models.
 */
using Parse;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

public class PodSummaryView : MonoBehaviour
{

    public Text TeamNameTextField;
    public PodDisclosurePanel PodUserDetail;

    List<GamePodMateView> GamePodMateViews;

    // Kept so that OnDestroy can take them off the pod controller's static events.
    Action onPodReady, onPodDeactivated, onPodReadyFromStart;

    void Awake()
    {
        // When a pod becomes ready, the panel shows itself, draws and hooks the pod's changes. The
        // events are static, so they still arrive while this object is inactive.
        GamePodController.GamePodReady += onPodReady = () =>
        {
            ShowPodSummaryPanel();
            RedrawGamePodSummary(null, null);
            GamePodController.CurrentGamePod.PropertyChanged += RedrawGamePodSummary;
        };

        // Hides the panel and unhooks the pod, if one is still set.
        GamePodController.GamePodDeactivated += onPodDeactivated = () =>
        {
            HidePodSummaryPanel();
            if (GamePodController.CurrentGamePod != null)
            {
                GamePodController.CurrentGamePod.PropertyChanged -= RedrawGamePodSummary;
            }
        };

        GamePodMateViews = new List<GamePodMateView>(transform.GetComponentsInChildren<GamePodMateView>());
    }

    void Start()
    {
        // With a pod already active, this does what the ready handler does. Otherwise the panel
        // hides and adds a second ready handler that only subscribes, alongside Awake's handler,
        // which also subscribes.
        if (GamePodController.CurrentGamePod != null)
        {
            ShowPodSummaryPanel();
            RedrawGamePodSummary(null, null);
            GamePodController.CurrentGamePod.PropertyChanged += RedrawGamePodSummary;
        }
        else
        {
            HidePodSummaryPanel();
            GamePodController.GamePodReady += onPodReadyFromStart = () =>
            {
                GamePodController.CurrentGamePod.PropertyChanged += RedrawGamePodSummary;
            };
        }
    }

    void OnDestroy()
    {
        GamePodController.GamePodReady -= onPodReady;
        GamePodController.GamePodReady -= onPodReadyFromStart;
        GamePodController.GamePodDeactivated -= onPodDeactivated;
        if (GamePodController.CurrentGamePod != null)
        {
            // Awake's and Start's handlers may both have subscribed it.
            GamePodController.CurrentGamePod.PropertyChanged -= RedrawGamePodSummary;
            GamePodController.CurrentGamePod.PropertyChanged -= RedrawGamePodSummary;
        }
    }

    /// <summary>
    /// The arguments are unused, which is why the code above can call this directly with nulls.
    /// </summary>
    void RedrawGamePodSummary(object sender, PropertyChangedEventArgs e)
    {
        new Assert(GamePodController.CurrentGamePod).IsNotNull();
        new Assert(GamePodController.CurrentGamePod.Players).IsNotNull();

        if(GamePodController.CurrentGamePod.Players.Count > GamePodMateViews.Count)
        {
            Debug.LogWarning("Too many pod mates to draw in the number of views given!");
            return;
        }

        // Draw pod name
        TeamNameTextField.text = GamePodController.CurrentGamePod.PodName;

        // Draw pod mates
        int playerIndex = 1;
        foreach(PublicUserModel podMate in GamePodController.CurrentGamePod.Players)
        {
            int viewIndex;
            if (podMate.IsCurrentUsersData)
            {
                viewIndex = 0;
                GamePodMateViews[viewIndex].PlayerUserModel = UserModel.CurrentUser;
            }
            else
            {
                viewIndex = playerIndex;
                ++playerIndex;
            }

            // EnablePlayer is called explicitly because the setter does nothing when the same
            // model is assigned again.
            GamePodMateViews[viewIndex].PlayerPublicUserModel = podMate;
            GamePodMateViews[viewIndex].EnablePlayer();
        }

        for(; playerIndex < GamePodMateViews.Count; ++playerIndex)
        {
            // Disabled slots keep their last model; only the enabled flag changes.
            GamePodMateViews[playerIndex].DisablePlayer();
        }
    }

    private void ShowPodSummaryPanel()
    {
        // Showing and hiding act on this object itself, so its children go with it.
        gameObject.SetActive(true);
    }

    private void HidePodSummaryPanel()
    {
        gameObject.SetActive(false);
    }
}
