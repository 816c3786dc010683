/// <summary>
/// Marks a notification the notification services can schedule.
/// </summary>
public interface IHMNotification
{
}
