/*
 * Static front for notification settings and operations. Local permission is a PlayerPrefs flag,
 * and remote permission lives on UserModel.CurrentUser. Schedule and cancel requests are
 * null-checked and then passed to one IHMNotificationService instance. That instance is fixed to
 * the Android implementation when the class initializes, so every platform goes through it unless
 * the field is reassigned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Parse;

public static class HMNotificationServices
{
	public static System.Action NotificationStateChanged = delegate { /* no op */ };
    private static string LOCAL_NOTIFICATION_KEY = "LocalNotifications";
	private static IHMNotificationService notificationService = new HMAndroidNotificationService();
	
	#region Static_Methods
	// LOCAL

    public static void AllowLocalNotifications()
    {
        PlayerPrefs.SetInt(LOCAL_NOTIFICATION_KEY, 1);
    }

    public static void ForbidLocalNotifications()
    {
        // cancel them all
        CancelAllLocalNotifications();

        // set the prefs
        PlayerPrefs.SetInt(LOCAL_NOTIFICATION_KEY, 0);
    }

    public static bool AreLocalNotificationsAllowed()
	{
        // A missing key counts as not allowed; a stored 1 gives true and a stored 0 gives false.
        return PlayerPrefs.HasKey(LOCAL_NOTIFICATION_KEY) ? PlayerPrefs.GetInt(LOCAL_NOTIFICATION_KEY) > 0 : false;
	}

	// REMOTE

    public static void AllowRemoteNotifications()
    {
        UserModel.CurrentUser.NotificationsEnabled = true;
        // Allowing remote notifications also registers for push through the ParsePushController
        // singleton, while forbidding them only clears the user flag.
        SA_Singleton<ParsePushController>.instance.RegisterForPush();
    }

    public static void ForbidRemoteNotifications()
    {
		UserModel.CurrentUser.NotificationsEnabled = false;
    }
	
	public static bool AreRemoteNotificationsAllowed()
	{
		return UserModel.CurrentUser.NotificationsEnabled;
	}

	public static void ScheduleLocalNotification(HMLocalNotification notification)
	{
        if (notification == null)
        {
            throw new ArgumentNullException("notification cannot be null");
        }

		notificationService.ScheduleLocalNotification(notification);
	}

	public static void CancelAllLocalNotifications ()
	{
        notificationService.CancelAllLocalNotifications();
	}

    public static void CancelAllLocalNotificationsWithUserInfo (KeyValuePair<string, object> userInfo)
    {
        notificationService.CancelAllLocalNotificationsWithUserInfo(userInfo);
    }

	public static void CancelLocalNotification(HMLocalNotification notification)
	{
        // A null notification and a missing identifier both raise ArgumentNullException, so
        // cancelling a notification that was never given an id fails here before reaching the
        // service.
        if (notification == null || notification.NotificationIdentifier == null)
        {
            throw new ArgumentNullException("notification.NotificationIdentifier cannot be null.");
        }

		notificationService.CancelLocalNotification(notification);
	}

	#endregion
}
