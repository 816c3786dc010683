/*
 * Drives cloud animators from journey progress. On start, every cloud set is set to idle. When the
 * journey reports a different world, the idle flag is cleared on each set below that world's
 * index. OnDestroy removes the event subscription made in Start.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CloudView : MonoBehaviour
{
    private const string cloudIdleBoolName = "Idle";
    [SerializeField]
    private Animator[] cloudSets;
    private int currentWorld = 0;

    #region Private Methods

    private void Start()
    {
        JourneyController.JourneyUpdated += JourneyUpdated;
        ResetClouds();
    }

    private void OnDestroy()
    {
        JourneyController.JourneyUpdated -= JourneyUpdated;
    }

    private void JourneyUpdated(object sender, JourneyUpdatedEventArgs e)
    {
        // Only a change of world triggers a reveal, so repeated updates for the same world do
        // nothing.
        if (e.CurrentWorld != currentWorld)
        {
            currentWorld = e.CurrentWorld;
            WorldRevealed(currentWorld);
        }
    }

    private void WorldRevealed(int revealedWorld)
    {
        if(currentWorld > 0)
        {
            // For example, world 3 clears idle on sets 0, 1 and 2.
            for(int i = 0; i <= revealedWorld - 1; i++)
            {
                cloudSets[i].SetBool(cloudIdleBoolName, false);
            }
        }
    }

    private void ResetClouds()
    {
        foreach(Animator animator in cloudSets)
        {
            animator.SetBool(cloudIdleBoolName, true);
        }
    }

    #endregion
}
