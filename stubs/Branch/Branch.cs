// Stand-in for the Branch Metrics SDK: no server; the link the app was opened with is set by a test (SimulateOpenedLink), share links are built locally.
using System;
using System.Collections.Generic;
using System.Text;

public static class Branch
{
	public delegate void BranchCallbackWithParams(Dictionary<string, object> parameters, string error);
	public delegate void BranchCallbackWithUrl(string url, string error);

	private static Dictionary<string, object> openedLink;

	/// <summary>Stand-in hook: the parameters of the link the app was opened with (null: opened without one).</summary>
	public static void SimulateOpenedLink(Dictionary<string, object> parameters) { openedLink = parameters; }

	/// <summary>Answers at once with the opening link's parameters.</summary>
	public static void initSession(BranchCallbackWithParams callback) { callback(getLatestReferringParams(), null); }

	public static Dictionary<string, object> getLatestReferringParams()
	{
		return openedLink != null ? new Dictionary<string, object>(openedLink) : new Dictionary<string, object>();
	}

	/// <summary>Answers with a link carrying the parameters (and feature, stage, tags) as its query.</summary>
	public static void shareLink(Dictionary<string, object> parameters, List<string> tags, string message, string feature, string stage, string defaultUrl, BranchCallbackWithUrl callback)
	{
		var all = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>());
		if (feature != null) all["~feature"] = feature;
		if (stage != null) all["~stage"] = stage;
		if (tags != null && tags.Count > 0) all["~tags"] = string.Join(",", tags);
		var url = new StringBuilder("https://app.link.local/?");
		foreach (KeyValuePair<string, object> p in all)
		{
			url.Append(Uri.EscapeDataString(p.Key)).Append('=').Append(Uri.EscapeDataString(Convert.ToString(p.Value) ?? "")).Append('&');
		}
		url.Length--;
		callback(url.ToString(), null);
	}
}
