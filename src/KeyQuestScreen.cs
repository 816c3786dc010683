/*
 * Fills in the quest panel. It sets text fields for the squad name, end time and step goal, and
 * forwards each member's name and progress by index to a ProgressSegmentController. Changing the
 * member count sets visibleCount and runs the controller's Init again.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyQuestScreen : MonoBehaviour
{
    [SerializeField] Text squadNameText;
    [SerializeField] Text questEndtimeText;
    [SerializeField] Text stepGoalText;
    [SerializeField] ProgressSegmentController progressController;

    // Use this for initialization
    void Start()
    {
        progressController.Init();
    }

    public void SetScreenInformation(string squadName, int memberCount, string endtime, int goal)
    {
        squadNameText.text = squadName;

        questEndtimeText.text = endtime;

        // Example: goal 5000 gives "Step goal:5000steps/2.4mi"; the distance part is fixed.
        stepGoalText.text = "Step goal:" + goal + "steps/2.4mi";

        progressController.visibleCount = memberCount;
        progressController.Init();
    }

    public void SetNumberOfPlayers(int numberOfPlayers)
    {
        progressController.visibleCount = numberOfPlayers;
        progressController.Init();
    }

    public void UpdateEndTime(string newTime)
    {
        questEndtimeText.text = newTime;
    }

    public void SetMemberInformation(string name, int index)
    {
        progressController.UpdateMemberInformation(index, name);
    }

    public void UpdateSingleMemberProgress(int memberPosition, float individualProgress)
    {
        progressController.UpdateMemberProgress(memberPosition, individualProgress);
    }

    public void UpdateAllMembersProgress(float[] allMembersProgress)
    {
        // Index i in the array is passed as the member position.
        for(int i=0; i<allMembersProgress.Length;i++)
        {
            progressController.UpdateMemberProgress(i,allMembersProgress[i]);
        }
    }

    public void SetPlayerNames(string[] names)
    {
        // Names are assigned by array position, the same indexing used for progress.
        for(int i=0; i<names.Length; i++)
        {
            progressController.UpdateMemberInformation(i, names[i]);
        }
    }
}
