/*
 * A menu panel that shows the current pod's name and its members in child GamePodMateView slots,
 * and offers invite and rename actions. Awake collects the slots and, if a pod already exists,
 * draws it and redraws on every pod property change. ShowComplete redraws each time the menu
 * finishes showing. The redraw keeps slot 0 for the current user, fills the others from 1 upward,
 * and sets any leftover slots to a null model, which disables them.
 */
using Parse;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PodDetailView : MenuVisibility
{
    /// <summary>
    /// Slot order is the order GetComponentsInChildren returns, so slot 0 is the first view found
    /// under this object.
    /// </summary>
    List<GamePodMateView> GamePodMateViews;

    [Header("Pod Detail Settings")]
    [SerializeField] [Space(10)]
    private Text TeamNameTextField;

    bool InviteLock = false;

    // Use this for initialization
    void Awake()
    {
        GamePodMateViews = new List<GamePodMateView>(GetComponentsInChildren<GamePodMateView>());

        // When no pod exists at Awake, nothing is subscribed here and the view is drawn only
        // through ShowComplete.
        if (GamePodController.CurrentGamePod != null)
        {
            RedrawPodDetailView();

            GamePodController.CurrentGamePod.PropertyChanged += (sender, e) =>
            {
                RedrawPodDetailView();
            };
        }
    }

    public override void ShowComplete()
    {
        base.ShowComplete();

        RedrawPodDetailView();
    }

    public void InviteToPod()
    {
        // An invite needs a pod that already has a non-empty ParseObjectId.
        if (GamePodController.CurrentGamePod == null ||
            GamePodController.CurrentGamePod.ParseObjectId == string.Empty)
        {
            Debug.LogWarning("Game pod mising or not ready yet");
            return;
        }

        // Same lock pattern as the slot view: submitting or dismissing the dialog releases it.
        if (!InviteLock)
        {
            Debug.Log("Clicked");
            InviteLock = true;

            var createDialog = GenericExpandingEditorDialog.CreateDialogInstance("Invite", "Join My Pod!", (inviteString) =>
            {
                GamePodController.InviteToGamePod(inviteString);
                InviteLock = false;
            });
            
            createDialog.DialogDismissed += (obj) => {
                InviteLock = false;
            };
        }
    }

    public void RenamePod()
    {
        GenericExpandingInputDialog.CreateDialogInstance("Rename Pod", "Enter the new name for your pod", (newName) => 
        {
            // An empty name shows an error dialog. Any other name is set on the local pod first,
            // then passed to RenameGamePod.
            if (newName != string.Empty)
            {
                GamePodController.CurrentGamePod.PodName = newName;
                GamePodController.RenameGamePod(GamePodController.CurrentGamePod, newName);
            }
            else
            {
                GenericExpandingDialogScript.CreateDialogInstance("Pod name cannot be empty.", "Error", 0, true, true, true).ShowDialog();
            }
        });
    }

    void RedrawPodDetailView()
    {
        new Assert(GamePodController.CurrentGamePod).IsNotNull();
        new Assert(GamePodController.CurrentGamePod.Players).IsNotNull();

        // When there are more players than slots, nothing is redrawn at all; for example, five
        // players with four slots leave the view as it was.
        if (GamePodController.CurrentGamePod.Players.Count > GamePodMateViews.Count)
        {
            Debug.LogWarning("Too many pod mates to draw in the number of views given!");
            return;
        }

        // Draw pod name
        TeamNameTextField.text = GamePodController.CurrentGamePod.PodName;

        // Draw pod mates
        int playerIndex = 1;
        // Null entries are skipped without using up a slot.
        foreach(PublicUserModel podMate in GamePodController.CurrentGamePod.Players)
        {
            if(podMate == null)
            {
                Debug.LogWarning("Player in gamepod was null", this);
                continue;
            }
            if (podMate.IsCurrentUsersData)
            {
                GamePodMateViews[0].PlayerPublicUserModel = podMate;
            }
            else
            {
                GamePodMateViews[playerIndex].PlayerPublicUserModel = podMate;
                ++playerIndex;
            }
        }

        // Disable remaining pod slots
        for (; playerIndex < GamePodMateViews.Count; ++playerIndex)
        {
            // Clearing the model makes the slot disable itself through its setter.
            GamePodMateViews[playerIndex].PlayerPublicUserModel = null;
        }
    }
}
