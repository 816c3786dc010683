/*
 * Holds one local notification's text, fire time, user info and platform identifier, and passes
 * itself to HMNotificationServices to be scheduled or cancelled. Schedule has to come before
 * Cancel. Cancel needs NotificationIdentifier, which is filled only when a service sets it during
 * scheduling, as the Android one does.
 */
using System;
using System.Collections.Generic;

public class HMLocalNotification : IHMNotification
{
	private string alertBody;
	/// <summary>
	/// DateTime.MinValue marks a fire date that was never set, and Schedule rejects it.
	/// </summary>
	private DateTime fireDate = DateTime.MinValue;
	private Dictionary<string, object> userInfo = new Dictionary<string, object>();
	private object notificationIdentifier;

	public HMLocalNotification(string requestedAlertBody, DateTime requestedNotificationTime)
	{
		alertBody = requestedAlertBody;
		fireDate = requestedNotificationTime;
	}

	public string AlertBody {
		get {
			return alertBody;
		}
		set {
			alertBody = value;
		}
	}

	public DateTime FireDate {
		get {
			return fireDate;
		}
		set {
			fireDate = value;
		}
	}

	public Dictionary<string, object> UserInfo {
		get {
			return userInfo;
		}
		set {
			userInfo = value;
		}
	}

	public object NotificationIdentifier {
		get {
			return notificationIdentifier;
		}
		set {
			notificationIdentifier = value;
		}
	}

	public void Schedule()
	{
		if (alertBody == null)
		{
			// Both checks throw before the service is reached, so an incomplete notification is
			// never handed to a platform.
			throw new NullReferenceException("alertBody has not been set");
		}
		if (fireDate == DateTime.MinValue) 
		{
			throw new NullReferenceException("fireDate has not been set");
		}
		HMNotificationServices.ScheduleLocalNotification(this);
	}

	public void Cancel()
	{
		if (notificationIdentifier == null) 
		{
			throw new NullReferenceException("notificationIdentifier has not been set");
		}

		HMNotificationServices.CancelLocalNotification(this);
	}
}
