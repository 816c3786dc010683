/*
 * Keeps this object active only for the current game pod's owner, rechecked on Awake and on each
 * GamePodReady; with no current pod, nothing changes.
 */
using UnityEngine;

public class EditPodNameView : MonoBehaviour
{
    private void Awake()
    {
        GamePodController.GamePodReady += UpdateVisibility;
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        if (GamePodController.CurrentGamePod != null)
        {
            gameObject.SetActive(GamePodController.CurrentGamePod.AmITheOwner());
        }
    }
}
