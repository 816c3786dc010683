/*
 * Builds one FriendCell per Friend under Table, copying the picture, the name and the in-pod flag
 * into it.
 */
using System;
using UnityEngine;

public class FriendInvitePanel : MonoBehaviour
{
    public GameObject FriendCellPrefab;

    public Transform Table;

    public void LoadTable(Friend[] friends)
    {
        foreach (Friend friend in friends)
        {
            // Existing rows are not removed, so each call appends; SetParent with false keeps the
            // prefab's local layout values rather than its world position.
            GameObject cellObject = UnityEngine.Object.Instantiate(FriendCellPrefab);
            cellObject.transform.SetParent(Table, false);
            FriendCell cell = cellObject.GetComponent<FriendCell>();
            cell.PlayerImage.sprite = friend.PlayerSprite;
            cell.InPodImage.enabled = friend.InPod;
            cell.PlayerNameText.text = friend.Name;
        }
    }
}
