// Stand-in for the Parse SDK's push and analytics: sends and events are recorded as rows of the in-process server; a test delivers a push with ParsePush.SimulateReceived.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
	public class ParsePush
	{
		/// <summary>The installations to reach (all when not set).</summary>
		public ParseQuery<ParseInstallation> Query { get; set; }
		public IDictionary<string, object> Data { get; set; }

		/// <summary>Raised when a push reaches this device.</summary>
		public static event EventHandler<ParsePushNotificationEventArgs> ParsePushNotificationReceived;

		/// <summary>Records the push as a "_Push" row: "data" and the "installationIds" of the installations it reaches.</summary>
		public Task SendAsync()
		{
			ServerQuery query = Query != null ? Query.Server : new ServerQuery("_Installation");
			IDictionary<string, object> data = Data;
			return ParseClient.Run(() => {
				List<object> to = ParseServer.Find(query, int.MaxValue).Select(r => r["objectId"]).ToList();
				return ParseServer.Save("_Push", null, new Dictionary<string, object> { { "data", ParseObject.Encode(data, null) }, { "installationIds", to } });
			});
		}

		/// <summary>Stand-in for the OS delivering a push to this device: raises ParsePushNotificationReceived with a copy of payload.</summary>
		public static void SimulateReceived(IDictionary<string, object> payload)
		{
			EventHandler<ParsePushNotificationEventArgs> handler = ParsePushNotificationReceived;
			if (handler != null) handler(null, new ParsePushNotificationEventArgs(new Dictionary<string, object>(payload)));
		}
	}

	public class ParsePushNotificationEventArgs : EventArgs
	{
		internal ParsePushNotificationEventArgs(IDictionary<string, object> payload) { Payload = payload; }
		public IDictionary<string, object> Payload { get; private set; }
	}

	public static class ParseAnalytics
	{
		/// <summary>Records an "_Event" row with "name" "AppOpened".</summary>
		public static Task TrackAppOpenedAsync()
		{
			return ParseClient.Run(() => ParseServer.Save("_Event", null, new Dictionary<string, object> { { "name", "AppOpened" } }));
		}
	}
}
