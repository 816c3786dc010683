using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the step tracker connectors.
/// Subclasses log in, fetch and poll their service and report through the protected On* methods,
/// which raise the matching events for TrackingServiceController and JourneyController.
/// </summary>
public abstract class BaseDataController
{
	/// <summary>
	/// Date and time form of the services' query ranges: UTC with its Z, as the subclasses write
	/// their end times.
	/// </summary>
	const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

	protected BaseDataController()
	{
	}

	#region Events
	public event EventHandler LoginComplete;
	public event EventHandler<TrackerFailureArgs> LoginFailed;
	public event EventHandler LoggedOut;
	/// <summary>
	/// Today's running total, from a poll or a single query.
	/// </summary>
	public event EventHandler<TrackerEventArgs> DataFetchComplete;
	public event EventHandler<TrackerHistoryEventArgs> HistoryDataFetchComplete;
	public event EventHandler<TrackerHistoryEventArgs> AllTimeDataFetchComplete;
	#endregion

	#region Service interface
	public abstract TrackingTypeEnum TrackingCapabilities { get; }

	public abstract void Login();

	public virtual void Logout()
	{
	}

	/// <summary>
	/// Only services with a native plugin hook into its listener.
	/// </summary>
	public virtual void InitializeNativePluginListeners()
	{
	}

	public abstract void QueryForUserData();
	public abstract void QueryForTrackingData(TrackingTypeEnum type);
	public abstract void QueryForHistoricalTrackingData(TrackingTypeEnum type, int numDays);
	/// <summary>
	/// updateTime is the number of seconds between polls.
	/// </summary>
	public abstract void StartPollingForTrackingData(TrackingTypeEnum type, int updateTime);
	public abstract void StopPolling();
	public abstract bool IsLoggedIn();
	public abstract Sprite GetIcon();
	#endregion

	#region State for subclasses
	protected bool KeepPolling { get; set; }
	protected bool IsPolling { get; set; }
	protected TrackingTypeEnum TrackingType { get; set; }
	protected int lastTrackingValue;
	/// <summary>
	/// Per-day values keyed by local midnight.
	/// </summary>
	protected SortedDictionary<DateTime, int> HistoricalActivityData { get; set; }
	#endregion

	#region Raising events
	protected void OnLoginComplete()
	{
		if (LoginComplete != null)
		{
			LoginComplete(this, EventArgs.Empty);
		}
	}

	protected void OnLoginFailed(TrackerFailureArgs args)
	{
		if (LoginFailed != null)
		{
			LoginFailed(this, args);
		}
	}

	protected void OnLoggedOut()
	{
		if (LoggedOut != null)
		{
			LoggedOut(this, EventArgs.Empty);
		}
	}

	protected void OnDataFetchComplete(TrackerEventArgs args)
	{
		if (DataFetchComplete != null)
		{
			DataFetchComplete(this, args);
		}
	}

	protected void OnHistoryDataFetchComplete(TrackerHistoryEventArgs args)
	{
		if (HistoryDataFetchComplete != null)
		{
			HistoryDataFetchComplete(this, args);
		}
	}

	protected void OnAllTimeDataFetchComplete(TrackerHistoryEventArgs args)
	{
		if (AllTimeDataFetchComplete != null)
		{
			AllTimeDataFetchComplete(this, args);
		}
	}
	#endregion

	#region Helpers
	/// <summary>
	/// Local midnight dayOffset days from today, in UTC; -1 is the start of yesterday.
	/// </summary>
	protected string GetBeginningOfDay(int dayOffset = 0)
	{
		return DateTime.Today.AddDays(dayOffset).ToUniversalTime().ToString(TimeFormat);
	}

	/// <summary>
	/// The last millisecond of the day dayOffset days from today.
	/// </summary>
	protected string GetEndOfDay(int dayOffset = 0)
	{
		return DateTime.Today.AddDays(dayOffset + 1).AddMilliseconds(-1).ToUniversalTime().ToString(TimeFormat);
	}

	/// <summary>
	/// Splits a query string "a=1&amp;b=2" into its unescaped names and values.
	/// </summary>
	protected Dictionary<string, string> GetRequestParameters(string query)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		foreach (string pair in query.Split('&'))
		{
			string[] parts = pair.Split(new char[] { '=' }, 2);
			parameters[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
		}
		return parameters;
	}

	/// <summary>
	/// Connectors are plain classes, so they reach Unity's Instantiate through here.
	/// </summary>
	protected static UnityEngine.Object Instantiate(UnityEngine.Object original)
	{
		return UnityEngine.Object.Instantiate(original);
	}
	#endregion
}
