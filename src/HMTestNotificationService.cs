/*
 * Implements the notification-service interface by only logging each call to the Unity console.
 * The log shows the notification's body and fire time, or the user-info pair, and nothing is
 * scheduled or cancelled.
 */
using UnityEngine;
using System.Collections.Generic;
public class HMTestNotificationService : IHMNotificationService
{
	public HMTestNotificationService ()
	{

	}

	public void ScheduleLocalNotification(HMLocalNotification notification)
	{
		Debug.Log("Scheduling local notification: '" + notification.AlertBody + "' @ " + notification.FireDate.ToString());
	}

	public void CancelAllLocalNotifications()
	{
		Debug.Log("Canceling all local notifications.");
	}

	public void CancelAllLocalNotificationsWithUserInfo(KeyValuePair<string, object> userInfo)
	{
		// String concatenation turns a null user-info value into an empty string, so this line
		// does not throw on it.
		Debug.Log("Canceling all local notifications with user info '" + userInfo.Key + "' = '" + userInfo.Value + "'");
	}

	public void CancelLocalNotification(HMLocalNotification notification)
	{
		Debug.Log("Canceling local notification '" + notification.AlertBody + "'");
	}
}
