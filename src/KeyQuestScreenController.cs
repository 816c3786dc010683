/*
 * Shows either quest progress or the pod's player list, depending on the current quest. Refresh
 * reads QuestController.CurrentQuest into a field that the private helpers rely on. An in-progress
 * quest activates the progress panel and sends the player count, monster names and progress ratios
 * to Screen. Any other status, or no quest, activates the player list panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class KeyQuestScreenController : MonoBehaviour, IRefreshable
{
    public KeyQuestScreen Screen = null;
    public GameObject PlayerListPanel = null;
    public GameObject QuestProgressPanel = null;

    /// <summary>
    /// Cached by Refresh. The update helpers read it, so they run only after Refresh has set it to
    /// a non-null quest.
    /// </summary>
    QuestModel currentQuest = null;

    #region Refreshable Implementation

    public void Refresh()
    {
        currentQuest = QuestController.CurrentQuest;
        if (currentQuest != null)
        {
            QuestStatus status = currentQuest.Status;
            switch (status)
            {
                case QuestStatus.InProgress:
                    UpdateQuestProgressPanel();
                    break;
                default:
                    SwitchToPodDetailPanel();
                    break;
            }
        }
        else
        {
            SwitchToPodDetailPanel();
        }
    }

    private void UpdateQuestProgressPanel()
    {
        SwitchToQuestProgressPanel();
        UpdateNumberOfPlayers();
        UpdatePlayerNames();
        UpdatePlayerProgress();
    }

    private void SwitchToQuestProgressPanel()
    {
        PlayerListPanel.SetActive(false);
        QuestProgressPanel.SetActive(true);
    }

    private void UpdateNumberOfPlayers()
    {
        Screen.SetNumberOfPlayers(currentQuest.Players.Count);
    }

    private void UpdatePlayerNames()
    {
        // Names follow the order of Players, the same order GetPlayerProgress uses.
        List<string> playerNames = new List<string>();
        foreach (PublicUserModel player in currentQuest.Players)
        {
            playerNames.Add(player.MonsterName);
        }
        Screen.SetPlayerNames(playerNames.ToArray());
    }

    private void UpdatePlayerProgress()
    {
        List<float> progress = GetPlayerProgress();
        SendPlayerProgressToScreen(progress);
    }

    /// <summary>
    /// Each ratio is the player's quest floobits over the goal, e.g. 45 of 90 gives 0.5. It is not
    /// clamped, so it can exceed 1.
    /// </summary>
    private List<float> GetPlayerProgress()
    {
        // A goal of 0 gives null. SendPlayerProgressToScreen then leaves the progress as it is.
        int goal = currentQuest.PlayerFloobitGoal;
        if (goal == 0)
        {
            Debug.LogError("Current quest floobit goal is 0!");
            return null;
        }

        List<float> progress = new List<float>();
        foreach (PublicUserModel player in currentQuest.Players)
        {
            float currentFloobitRatio = player.QuestFloobits / goal;
            progress.Add(currentFloobitRatio);
        }
        return progress;
    }

    private void SendPlayerProgressToScreen(List<float> progress)
    {
        if (progress == null)
        {
            return;
        }
        Screen.UpdateAllMembersProgress(progress.ToArray());
    }

    private void SwitchToPodDetailPanel()
    {
        QuestProgressPanel.SetActive(false);
        PlayerListPanel.SetActive(true);
    }

    #endregion
}
