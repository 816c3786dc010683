/*
 * Holds the UI references of one friend row, which FriendInvitePanel fills in.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendCell : MonoBehaviour
{
    public Image PlayerImage;

    public Image InPodImage;

    public Text PlayerNameText;
}
