/*
 * A button that starts the next quest and shows the quest status as text. Update refreshes the
 * state at most once a second through UpdateButtonState, which maps the quest status to a label
 * and an interactable flag. Clicking disables the button and sets WaitingForButtonResponse, so
 * polling leaves the button alone until the callback clears the flag. The callback then shows an
 * error or adds the new quest.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QuestButton : MonoBehaviour
{
    private Button QuestUIButton;
    private Text QuestUIButtonText;
    private bool WaitingForButtonResponse;

    /// <summary>
    /// MinValue makes the first Update refresh at once.
    /// </summary>
    DateTime LastUpdate = DateTime.MinValue;

    void Awake()
    {
        QuestUIButton = transform.GetComponentInChildren<Button>();
        QuestUIButtonText = QuestUIButton.GetComponentInChildren<Text>();

        // Asserts that both the button and its label were found.
        new Assert(QuestUIButton).IsNotNull();
        new Assert(QuestUIButtonText).IsNotNull();
    }

    void Update()
    {
        if (DateTime.Now > LastUpdate.AddSeconds(1))
        {
            LastUpdate = DateTime.Now;
            UpdateButtonState();
        }
    }

    public void StartQuestClicked()
    {
        new Assert(JourneyController.CurrentJourney, "CurrentJourney was null, can't start Quest.").IsNotNull();
        // The quest key comes from the current journey and the players from the current pod, which
        // must both be set.
        QuestKey nextQuestKey = JourneyController.CurrentJourney.NextKeyNeeded();

        ParseCloudController.CloudCallback<ParseQuestObject> parseCloudCallback = StartQuestCallback;
        QuestController.InitiateQuest(GamePodController.CurrentGamePod.Players, nextQuestKey, parseCloudCallback);
        WaitingForButtonResponse = true;
        QuestUIButton.interactable = false;
    }

    private void StartQuestCallback(System.Threading.Tasks.Task<ParseQuestObject> initiateQuestTask)
    {
        // Cleared on success and failure alike, so the next poll sets the button state again.
        WaitingForButtonResponse = false;
        if (initiateQuestTask.IsFaulted || initiateQuestTask.IsCanceled)
        {
            GenericExpandingDialogScript.CreateDialogInstance("Failed to start quest.", "Error", 0, true, true, true).ShowDialog();
            Debug.LogError("Failed to initiate quest: " + initiateQuestTask.Exception);
        }
        else
        {
            QuestModel newQuest = new QuestModel();
            
            // The server result is copied into a new local model and added to the quest list.
            newQuest.CopyFromParseObject(initiateQuestTask.Result);
            QuestController.AllQuests.AddQuest(newQuest);
        }

    }

    private void UpdateButtonState()
    {
        if (QuestUIButtonText == null || QuestUIButton == null)
        {
            return;
        }

        if (WaitingForButtonResponse)
        {
            return;
        }

        // ReadyToStart and Failed both let the player start. Any status not listed leaves the
        // button as it is.
        switch (QuestController.DetermineQuestStatus())
        {
            case QuestStatus.ReadyToStart:
            case QuestStatus.Failed:
                QuestUIButton.interactable = true;
                QuestUIButtonText.text = "Start Quest Tomorrow";
                break;
            case QuestStatus.StartingTomorrow:
                QuestUIButton.interactable = false;
                // Countdown text comes from CurrentQuest and is refreshed on each poll.
                QuestUIButtonText.text = "Quest Starts In\n" + QuestController.CurrentQuest.GetQuestStartCountDown();
                break;
            case QuestStatus.InProgress:
                QuestUIButton.interactable = false;
                QuestUIButtonText.text = "Quest in Progress\n" + "Time left: " + QuestController.CurrentQuest.GetQuestFinishCountDown();
                break;
            case QuestStatus.NextWorldCompleted:
            case QuestStatus.Succeeded:
                QuestUIButton.interactable = false;
                QuestUIButtonText.text = "Quest Complete!";
                break;
            case QuestStatus.AllQuestsCompleted:
                QuestUIButton.interactable = false;
                QuestUIButtonText.text = "All Quests Complete!";
                break;
        }
    }
}
