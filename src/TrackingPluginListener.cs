using System;
using UnityEngine;

/// <summary>
/// Relays native plugin calls to assignable delegates: each public method forwards its string
/// payload, or nothing for a login success, to the matching Action field.
/// </summary>
public class TrackingPluginListener : SA_Singleton<TrackingPluginListener>
{
	/// <summary>
	/// Each delegate starts as a lambda that does nothing, so calls that arrive before a handler is
	/// assigned have no effect.
	/// </summary>
	public Action NativeLoginComplete		   = () => {};
	public Action<string> NativeLoginFailed    = (a) => {};
	
	public Action<string> NativeStepsTodayCallback			   = (a) => {};
	public Action<string> NativeDailyStepHistoryCallback	   = (a) => {};
	public Action<string> NativeHourlyStepHistoryCallback	   = (a) => {};

	public void LoginComplete ()
	{
		NativeLoginComplete ();
	}

	public void LoginFailed (string message)
	{
		NativeLoginFailed (message);
	}

	public void StepsTodayCallback (string data)
	{
		NativeStepsTodayCallback (data);
	}
	
	public void DailyStepHistoryCallback (string data)
	{
		NativeDailyStepHistoryCallback (data);
	}
	
	public void HourlyStepHistoryCallback (string data)
	{
		NativeHourlyStepHistoryCallback (data);
	}
}
