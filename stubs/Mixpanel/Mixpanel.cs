// Stand-in for the Mixpanel Unity plug-in: sends nothing; records every event and profile update (SentEvents, SentProfiles) and logs each event.
using System.Collections.Generic;
using UnityEngine;

public static class Mixpanel
{
	private const string DistinctIdKey = "mixpanel_distinct_id";

	public static string Token { get; set; }

	/// <summary>Sent with every event.</summary>
	public static IDictionary<string, object> SuperProperties { get; } = new Dictionary<string, object>();

	/// <summary>Stand-in: each event sent, with its full properties (super properties, token, distinct_id included).</summary>
	public static List<KeyValuePair<string, IDictionary<string, object>>> SentEvents = new List<KeyValuePair<string, IDictionary<string, object>>>();

	/// <summary>Stand-in: each profile update ("$set", "$set_once" ...) with its properties.</summary>
	public static List<KeyValuePair<string, IDictionary<string, object>>> SentProfiles = new List<KeyValuePair<string, IDictionary<string, object>>>();

	public static void setDistinctID(string uniqueId) { PlayerPrefs.SetString(DistinctIdKey, uniqueId); }

	/// <summary>The stored id; the device's id is stored on first use.</summary>
	private static string DistinctId
	{
		get
		{
			if (!PlayerPrefs.HasKey(DistinctIdKey)) setDistinctID(SystemInfo.deviceUniqueIdentifier);
			return PlayerPrefs.GetString(DistinctIdKey);
		}
	}

	public static void SendEvent(string eventName) { SendEvent(eventName, null); }

	public static void SendEvent(string eventName, IDictionary<string, object> properties)
	{
		var sent = new Dictionary<string, object>();
		lock (SentEvents)
		{
			foreach (KeyValuePair<string, object> p in SuperProperties) sent[p.Key] = p.Value;
			if (properties != null) foreach (KeyValuePair<string, object> p in properties) sent[p.Key] = p.Value;
			sent["token"] = Token;
			sent["distinct_id"] = DistinctId;
			SentEvents.Add(new KeyValuePair<string, IDictionary<string, object>>(eventName, sent));
		}
		Debug.Log("Mixpanel event: " + eventName);
	}

	public static void SendProfile(string operation, IDictionary<string, object> properties)
	{
		lock (SentProfiles)
		{
			SentProfiles.Add(new KeyValuePair<string, IDictionary<string, object>>(operation, new Dictionary<string, object>(properties)));
		}
	}
}
