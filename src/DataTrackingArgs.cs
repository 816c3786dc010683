using System;

/// <summary>
/// Names the tracking service the player picked, e.g. "Fitbit" or "Health App".
/// </summary>
public class DataTrackingArgs : EventArgs
{
	public string DataServiceName { get; set; }
}
