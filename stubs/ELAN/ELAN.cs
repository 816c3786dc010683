// Stand-in for ELAN (Android local notifications): no device; keeps what was scheduled and cancelled (ELANManager.Scheduled, Cancelled).
using System.Collections.Generic;

public static class ELANManager
{
	private static int lastId;

	/// <summary>Stand-in: every notification sent, in order (cancelling does not remove it).</summary>
	public static List<ELANNotification> Scheduled = new List<ELANNotification>();

	/// <summary>Stand-in: every id cancelled, in order.</summary>
	public static List<int> Cancelled = new List<int>();

	internal static int Schedule(ELANNotification notification)
	{
		lock (Scheduled)
		{
			notification.ID = ++lastId;
			Scheduled.Add(notification);
			return notification.ID;
		}
	}

	/// <summary>Cancels every sent notification not cancelled yet.</summary>
	public static void CancelAllNotifications()
	{
		lock (Scheduled)
		{
			foreach (ELANNotification n in Scheduled)
			{
				if (!Cancelled.Contains(n.ID)) Cancelled.Add(n.ID);
			}
		}
	}

	public static void CancelLocalNotification(int id)
	{
		lock (Scheduled) Cancelled.Add(id);
	}
}

public class ELANNotification
{
	public string title;
	public string message;
	public string soundName;
	public bool useSound;
	public bool useVibration;
	/// <summary>Seconds from now.</summary>
	public int delay;
	/// <summary>Given by send().</summary>
	public int ID;

	/// <summary>Schedules it; returns its id.</summary>
	public int send() { return ELANManager.Schedule(this); }
}
