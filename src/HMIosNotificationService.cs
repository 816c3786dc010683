/*
 * Satisfies the notification-service interface with four methods whose bodies do nothing, so
 * scheduling or cancelling through it has no effect.
 */
using System.Collections.Generic;
public class HMIosNotificationService : IHMNotificationService
{
	public HMIosNotificationService ()
	{
		
	}

	public void ScheduleLocalNotification(HMLocalNotification notification)
	{
	}

	public void CancelAllLocalNotifications()
	{
	}

	public void CancelAllLocalNotificationsWithUserInfo(KeyValuePair<string, object> userInfo)
	{
	}
	

	public void CancelLocalNotification(HMLocalNotification notification)
	{
	}
}
