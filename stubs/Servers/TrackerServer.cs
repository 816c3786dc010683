// Stand-in for the step trackers' web APIs (Fitbit, LifeLog, Jawbone): their OAuth token and step endpoints on 127.0.0.1, answered from the step records a test gives it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Stubs
{
	/// <summary>
	/// One server for the three APIs (their paths do not overlap). SignIn plays the service's sign-in
	/// page and gives the code its redirect carries; the token endpoints trade a code or a refresh token
	/// for tokens; the step endpoints answer a valid Bearer token from the records, in local time.
	/// </summary>
	public class TrackerServer : LocalServer
	{
		public static readonly string[] Hosts = { "api.fitbit.com", "platform.lifelog.sonymobile.com", "jawbone.com" };
		const string Stamp = "yyyy-MM-ddTHH:mm:ss.fffZ";

		readonly List<(DateTime time, int steps)> records = new List<(DateTime, int)>();
		readonly HashSet<string> codes = new HashSet<string>(), accessTokens = new HashSet<string>(), refreshTokens = new HashSet<string>();
		int issued;

		/// <summary>Seconds the issued access tokens are said to last.</summary>
		public int TokenLifetime { get; set; } = 3600;

		/// <summary>Points the APIs' hosts at this server.</summary>
		public TrackerServer MapHosts()
		{
			foreach (string host in Hosts) HostMap.Set(host, HostAndPort);
			return this;
		}

		public void AddSteps(DateTime time, int steps) { lock (records) records.Add((time, steps)); }

		/// <summary>The player signs in: a code good for one token request.</summary>
		public string SignIn() { lock (records) { string code = "code" + ++issued; codes.Add(code); return code; } }

		/// <summary>The access tokens expire; with refresh too, every token is revoked.</summary>
		public void ExpireTokens(bool refresh = false)
		{
			lock (records)
			{
				accessTokens.Clear();
				if (refresh) refreshTokens.Clear();
			}
		}

		protected override (int status, string body) Handle(string method, string path, string query, string body, WebHeaderCollection headers)
		{
			lock (records)
			{
				if (path == "/oauth2/token" || path == "/oauth/2/token" || path == "/oauth/2/refresh_token" || path == "/auth/oauth2/token") return Token(Fields(body));
				string auth = headers["Authorization"] ?? "";
				if (!auth.StartsWith("Bearer ") || !accessTokens.Contains(auth.Substring(7))) return (401, Json(new { errors = new[] { new { errorType = "invalid_token" } } }));
				Dictionary<string, string> q = Fields(query);
				Match m;
				if ((m = Regex.Match(path, "^/1/user/-/activities/steps/date/([^/]+)/1d/15min.json$")).Success) return (200, FitbitDay(m.Groups[1].Value == "today" ? DateTime.Today : Day(m.Groups[1].Value)));
				if ((m = Regex.Match(path, "^/1/user/-/activities/steps/date/([^/]+)/([^/]+).json$")).Success) return (200, FitbitDays(Day(m.Groups[1].Value), Day(m.Groups[2].Value)));
				if (path == "/v1/users/me/activities") return (200, LifeLogActivities(q));
				if (path == "/nudge/api/v.1.1/users/@me/moves") return (200, JawboneMoves(q));
				return (404, Json(new { error = "not_found" }));
			}
		}

		/// <summary>Code or refresh token in, tokens out; a bad one answers an error body.</summary>
		(int, string) Token(Dictionary<string, string> form)
		{
			string grant = form.GetValueOrDefault("grant_type");
			bool good = grant == "authorization_code" ? codes.Remove(form.GetValueOrDefault("code") ?? "") : grant == "refresh_token" && refreshTokens.Remove(form.GetValueOrDefault("refresh_token") ?? "");
			if (!good) return (400, Json(new { error = "invalid_grant" }));
			string access = "access" + ++issued, refresh = "refresh" + issued;
			accessTokens.Add(access);
			refreshTokens.Add(refresh);
			return (200, Json(new { access_token = access, refresh_token = refresh, expires_in = TokenLifetime }));
		}

		IEnumerable<(DateTime time, int steps)> Between(DateTime from, DateTime to) => records.Where(r => r.time >= from && r.time < to);

		/// <summary>The day's total and its 15-minute dataset.</summary>
		string FitbitDay(DateTime day)
		{
			var dataset = Between(day, day.AddDays(1)).GroupBy(r => r.time.Date.AddMinutes(r.time.Hour * 60 + r.time.Minute / 15 * 15)).OrderBy(g => g.Key)
				.Select(g => new Dictionary<string, object> { { "time", g.Key.ToString("HH:mm:ss") }, { "value", g.Sum(r => r.steps) } });
			return Json(new Dictionary<string, object> {
				{ "activities-steps", new[] { DayTotal(day) } },
				{ "activities-steps-intraday", new Dictionary<string, object> { { "dataset", dataset }, { "datasetInterval", 15 } } } });
		}

		/// <summary>One total per day from start to end, values as strings.</summary>
		string FitbitDays(DateTime start, DateTime end)
		{
			return Json(new Dictionary<string, object> { { "activities-steps", Enumerable.Range(0, (end - start).Days + 1).Select(i => DayTotal(start.AddDays(i))) } });
		}

		Dictionary<string, string> DayTotal(DateTime day) => new Dictionary<string, string> { { "dateTime", day.ToString("yyyy-MM-dd") }, { "value", Between(day, day.AddDays(1)).Sum(r => r.steps).ToString() } };

		/// <summary>One walk activity per record from start_time to end_time (none: now).</summary>
		string LifeLogActivities(Dictionary<string, string> q)
		{
			DateTime start = DateTime.Parse(q.GetValueOrDefault("start_time") ?? "2000-01-01", CultureInfo.InvariantCulture);
			DateTime end = q.ContainsKey("end_time") ? DateTime.Parse(q["end_time"], CultureInfo.InvariantCulture) : DateTime.Now.AddSeconds(1);
			var result = Between(start, end).Select((r, i) => new Dictionary<string, object> {
				{ "id", "walk" + i }, { "type", "physical" }, { "subtype", "walk" },
				{ "startTime", r.time.ToUniversalTime().ToString(Stamp) }, { "endTime", r.time.AddMinutes(1).ToUniversalTime().ToString(Stamp) },
				{ "details", new Dictionary<string, object> { { "steps", new[] { r.steps } } } } });
			return Json(new { result });
		}

		/// <summary>A move item per day (date=yyyyMMdd, or the days of start_time..end_time in Unix seconds) with its total and hourly totals.</summary>
		string JawboneMoves(Dictionary<string, string> q)
		{
			IEnumerable<DateTime> days = q.ContainsKey("date") ? new[] { DateTime.ParseExact(q["date"], "yyyyMMdd", CultureInfo.InvariantCulture) }
				: Between(Unix(q["start_time"]), Unix(q["end_time"]).AddSeconds(1)).Select(r => r.time.Date).Distinct().OrderBy(d => d);
			var items = days.Select(day => new {
				date = day.ToString("yyyyMMdd"),
				details = new {
					steps = Between(day, day.AddDays(1)).Sum(r => r.steps),
					hourly_totals = Between(day, day.AddDays(1)).GroupBy(r => r.time.ToString("yyyyMMddHH")).ToDictionary(g => g.Key, g => new { steps = g.Sum(r => r.steps) })
				}
			});
			return Json(new { data = new { items } });
		}

		static DateTime Day(string s) => DateTime.ParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture);
		static DateTime Unix(string s) => DateTimeOffset.FromUnixTimeSeconds(long.Parse(s)).LocalDateTime;
		static string Json(object o) => JsonSerializer.Serialize(o);

		/// <summary>A form body or query string as unescaped names and values.</summary>
		static Dictionary<string, string> Fields(string s)
		{
			return s.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
				.ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
		}
	}
}
