using System;
using UnityEngine;

public class FriendInvitePanel : MonoBehaviour
{
    public GameObject FriendCellPrefab;

    public Transform Table;

    /// <summary>
    /// Appends one cell per friend and never clears existing cells, so calling it twice lists
    /// friends twice. A null array throws.
    /// </summary>
    public void LoadTable(Friend[] friends)
    {
        Friend[] array = friends;

        foreach (Friend friend in array)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate(FriendCellPrefab);
            // Passing false keeps the prefab's local layout instead of its world position under
            // the table.
            gameObject.transform.SetParent(Table, false);
            FriendCell component = gameObject.GetComponent<FriendCell>();
            component.PlayerImage.sprite = friend.PlayerSprite;
            // The in-pod marker shows only for friends already in the pod.
            component.InPodImage.enabled = friend.InPod;
            component.PlayerNameText.text = friend.Name;
        }
    }
}
