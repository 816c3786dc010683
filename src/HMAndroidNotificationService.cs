/*
 * Schedules and cancels local notifications through the ELAN plug-in. ScheduleLocalNotification
 * turns an HMLocalNotification into an ELANNotification with a delay in seconds and stores the
 * plug-in's int id on the notification. CancelLocalNotification later casts that id back to cancel
 * the notification. Cancelling by user info falls back to cancelling everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class HMAndroidNotificationService : IHMNotificationService
{
	public HMAndroidNotificationService ()
	{
		
	}

	public void ScheduleLocalNotification(HMLocalNotification notification)
	{
		DateTime now = DateTime.Now;
		// The delay is FireDate minus the local time now, and the int cast truncates it: a fire
		// date 90.7 seconds ahead gives 90, and a past date gives a negative delay.
		TimeSpan dateDifference = notification.FireDate.Subtract(now);

		ELANNotification newNotification = new ELANNotification();
		newNotification.title = "Habit Monster";
		newNotification.soundName = "desk_bell";
		newNotification.useSound = true;
		newNotification.useVibration = true;
		newNotification.message = notification.AlertBody;
		newNotification.delay = (int)dateDifference.TotalSeconds;

		// The plug-in's int id is kept as the identifier; CancelLocalNotification casts it back.
		notification.NotificationIdentifier = newNotification.send();
	}

	public void CancelAllLocalNotifications()
	{
		ELANManager.CancelAllNotifications();
	}

	public void CancelAllLocalNotificationsWithUserInfo(KeyValuePair<string, object> userInfo)
	{
		CancelAllLocalNotifications();
		// Android can't handle userInfo well, so let's just cancel everything
	}

	public void CancelLocalNotification(HMLocalNotification notification)
	{
		if (notification.NotificationIdentifier != null)
		{
			int identifier = (int)notification.NotificationIdentifier;
			ELANManager.CancelLocalNotification (identifier);
		}
		else
		{
			Debug.LogWarning("Cannot cancel notification with null NotificationIdentifier.");
		}
	}
	
}
