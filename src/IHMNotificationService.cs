using System.Collections.Generic;

/// <summary>
/// A platform's local notification scheduler, used through HMNotificationServices.
/// </summary>
public interface IHMNotificationService
{
	void ScheduleLocalNotification(HMLocalNotification notification);
	void CancelAllLocalNotifications();
	void CancelAllLocalNotificationsWithUserInfo(KeyValuePair<string, object> userInfo);
	void CancelLocalNotification(HMLocalNotification notification);
}
