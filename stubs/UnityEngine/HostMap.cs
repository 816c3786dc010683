// Stand-in for the outside servers' addresses: URLs whose host is mapped are rewritten to a local stand-in on 127.0.0.1.
using System;
using System.Collections.Generic;

namespace Stubs
{
	/// <summary>Host map from env STUB_HOSTS ("host=127.0.0.1:port;host2=127.0.0.1:port2") plus Set/Clear for tests.</summary>
	public static class HostMap
	{
		static readonly object gate = new object();
		static Dictionary<string, string> map;

		static Dictionary<string, string> Map
		{
			get
			{
				if (map != null) return map;
				map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (var pair in (Environment.GetEnvironmentVariable("STUB_HOSTS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
				{
					var kv = pair.Split('=', 2);
					if (kv.Length == 2) map[kv[0].Trim()] = kv[1].Trim();
				}
				return map;
			}
		}

		/// <summary>Maps host (e.g. "api.fitbit.com") to hostAndPort (e.g. "127.0.0.1:5123").</summary>
		public static void Set(string host, string hostAndPort) { lock (gate) Map[host] = hostAndPort; }
		/// <summary>Drops every mapping, also those from STUB_HOSTS.</summary>
		public static void Clear() { lock (gate) map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }

		/// <summary>"https://host:443/p?q" becomes "http://127.0.0.1:port/p?q" when host is mapped; other URLs are returned as they are.</summary>
		public static string Resolve(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out var u) || (u.Scheme != "http" && u.Scheme != "https")) return url;
			string target;
			lock (gate) if (!Map.TryGetValue(u.Host, out target)) return url;
			return "http://" + target + u.PathAndQuery;
		}
	}
}
