/*
 * When the inspector box is ticked, asks GamePodController to add a user to a pod, using the
 * serialized monster name, pod id and referring user id. It clears the box first, so one tick
 * sends one request.
 */
using System;
using UnityEngine;

public class TestPodInvite : MonoBehaviour
{
	[SerializeField, Header("Check this box to send invite:")]
	private bool CreateInviteToggle;

    [Header("Custom invite data:")]
    [SerializeField]
    private string ReferringUserId = "NHhpl6iAhI";
    [SerializeField]
    private string MonsterName = "Alfotron";
    [SerializeField]
    private string GamePodId = "6vXPqAf8IB";

	void Update()
	{
		if (CreateInviteToggle)
		{
			Console.WriteLine("Setting invite data! Restart app to see the invite.");
			CreateInviteToggle = false;

			GamePodController.AskToAddUserToPod(MonsterName, GamePodId, ReferringUserId);
		}
	}
}
