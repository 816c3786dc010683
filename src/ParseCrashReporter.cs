using UnityEngine;
using System.Collections.Generic;
using Parse;

public class ParseCrashReporter : MonoBehaviour {
	
	public static void ProcessCrashReport () {
		if (CrashReport.lastReport != null) {
			var report = CrashReport.lastReport;

			ParseObject parseReport = new ParseObject("CrashReports");
			parseReport["text"] = report.text;
			parseReport["time"] = report.time;
			parseReport["user"] = ParseUser.CurrentUser;
			// The report is removed once it is saved, so a failed upload is sent at the next start.
			parseReport.SaveAsync ().ContinueWith(t => {
				if (!t.IsFaulted && !t.IsCanceled) {
					ParseProcessQueue.QueueOnMainThread(report.Remove);
				}
			});

			// Track the event in mixpanel
			string eventString = "user_sent_crash_report";
			Dictionary<string, object> properties = new Dictionary<string, object>() {
				{ "time", report.time }
			};
			// The event carries only the crash time, not the report text.
			Mixpanel.SendEvent(eventString, properties);

		}
	}
}
