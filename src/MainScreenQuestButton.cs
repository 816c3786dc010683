/*
 * Shows a start-quest button in place of a step meter while the quest status is ready to start or
 * failed. The button starts hidden, and a JourneyController gate-stop event shows it. While it is
 * visible, Update polls the status about every 100 ms and hides it once neither status holds. A
 * click starts a quest through QuestController and disables the button until the asynchronous
 * callback re-enables it. The callback then either reports a failure or hides the button and
 * records the new quest.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Parse;

public class MainScreenQuestButton : MonoBehaviour
{
    [SerializeField] GameObject StepMeter;

    Button StartQuestButton;
    /// <summary>
    /// MinValue makes the first Update check run at once.
    /// </summary>
    DateTime LastUpdate = DateTime.MinValue;

    void Awake()
    {
        StartQuestButton = gameObject.GetComponent<Button>();
        new Assert(StartQuestButton, "MainScreenQuestButton").IsNotNull();
    }

    void Start()
    {
        // Deactivating its own GameObject also stops Update, so the polling only runs while the
        // button is shown.
        DeactivateButton();

        // Subscribed once here and not removed; the handler still runs while this GameObject is
        // inactive, so it can bring the button back.
        JourneyController.StoppedAtGate += (gate) => {
            if ( QuestController.DetermineQuestStatus() == QuestStatus.ReadyToStart || QuestController.DetermineQuestStatus() == QuestStatus.Failed )
            {
                ActivateButton();
            }
        };
    }

    void Update()
    {
        // Throttles the status check to about ten times a second instead of once per frame.
        if ( DateTime.Now > LastUpdate.AddMilliseconds( 100 ))
        {
            LastUpdate = DateTime.Now;
            QuestStatus questStatus = QuestController.DetermineQuestStatus();
            if ( questStatus != QuestStatus.ReadyToStart && questStatus != QuestStatus.Failed )
            {
                Debug.Log( "Hiding quest button: " + questStatus );
                DeactivateButton();
            }
        }
    }

    public void DeactivateButton()
    {
        gameObject.SetActive(false);
        StepMeter.SetActive(true);
    }

    public void ActivateButton()
    {
        gameObject.SetActive(true);
        StepMeter.SetActive(false);
    }

    public void StartQuestClicked()
    {
        new Assert(JourneyController.CurrentJourney, "CurrentJourney was null, can't start Quest.").IsNotNull();
        QuestKey questKeyNeeded = JourneyController.CurrentJourney.NextKeyNeeded();
        ParseCloudController.CloudCallback<ParseQuestObject> parseCloudCallback = StartQuestCallback;

        QuestController.InitiateQuest( GamePodController.CurrentGamePod.Players, questKeyNeeded, parseCloudCallback );

        // Blocks repeat clicks while the request is pending; StartQuestCallback turns the button
        // back on.
        StartQuestButton.interactable = false;
    }

    //Require extra method to extract info and to disable button
    private void StartQuestCallback( System.Threading.Tasks.Task<ParseQuestObject> initiateQuestTask )
    {
        // Re-enabled before the fault check so the player can retry after an error.
        StartQuestButton.interactable = true;
        if ( initiateQuestTask.IsFaulted || initiateQuestTask.IsCanceled )
        {
            GenericExpandingDialogScript genericErrorDialog = GenericExpandingDialogScript.CreateDialogInstance( "Failed to start quest.", "Error", 0, true, true, true );
            genericErrorDialog.ShowDialog();
            Debug.LogError( "Failed to initiate quest: " + initiateQuestTask.Exception );
            return;
        }
        DeactivateButton();

        //Make sure we remember the quest we just started for the Current Game Pod so we know about it right away
        QuestModel questModel = new QuestModel();
        // Result is read only after the fault and cancel checks, because reading it on a faulted
        // task throws.
        questModel.CopyFromParseObject( initiateQuestTask.Result );

        QuestController.AllQuests.AddQuest( questModel );
    }
}
