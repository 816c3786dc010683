// Stand-in for WWW, WWWForm, Caching, Network and CrashReport: real HTTP through one shared HttpClient (URLs pass Stubs.HostMap); the rest plain records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Stubs;

namespace UnityEngine
{
	/// <summary>Starts its request at construction on a background task; yield it in a coroutine to wait.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task task;
		byte[] data = new byte[0];
		AssetBundle bundle;

		public string url { get; }
		public bool isDone => task.IsCompleted;
		/// <summary>
		/// Unity's WWW reports the download's progress between 0 and 1; this stub gives only 0
		/// while the request runs and 1 once its task has completed.
		/// </summary>
		public float progress => isDone ? 1f : 0f;
		/// <summary>Null on 2xx; else "code reason" or the exception's message.</summary>
		public string error { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public byte[] bytes => data;
		public string text => Encoding.UTF8.GetString(data);
		public override bool keepWaiting => !isDone;
		public AssetBundle assetBundle => bundle ?? (bundle = isDone && error == null ? AssetBundle.LoadFromMemory(data) : null);

		public WWW(string url) : this(url, null, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null) { }

		WWW(string url, byte[] postData, Dictionary<string, string> headers, Action<byte[]> onDone)
		{
			this.url = url;
			Engine.BeginWork();
			task = Task.Run(() => Send(postData, headers, onDone));
		}

		async Task Send(byte[] postData, Dictionary<string, string> headers, Action<byte[]> onDone)
		{
			try
			{
				if (Uri.TryCreate(url, UriKind.Absolute, out var u) && u.IsFile) { data = File.ReadAllBytes(u.LocalPath); return; }
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, HostMap.Resolve(url));
				if (postData != null) req.Content = new ByteArrayContent(postData);
				foreach (var h in headers ?? new Dictionary<string, string>())
					if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
					{
						req.Content.Headers.Remove(h.Key);
						req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				using var resp = await client.SendAsync(req);
				var body = await resp.Content.ReadAsByteArrayAsync();
				responseHeaders = resp.Headers.Concat(resp.Content.Headers).ToDictionary(h => h.Key.ToUpperInvariant(), h => string.Join(", ", h.Value));
				responseHeaders["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
				data = body;
				if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				else onDone?.Invoke(body);
			}
			catch (Exception e) { error = e.InnerException?.Message ?? e.Message; }
			finally { Engine.EndWork(); }
		}

		/// <summary>Downloads like WWW(url) and keeps the bytes under Caching's folder by url and version.</summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string file = Caching.FileFor(url, version);
			if (File.Exists(file)) url = new Uri(file).AbsoluteUri;
			return new WWW(url, null, null, body => { Directory.CreateDirectory(Caching.Folder); File.WriteAllBytes(file, body); });
		}

		/// <summary>
		/// Unity's Dispose aborts an unfinished request; here it does nothing, so the background
		/// task runs to its end and still calls Engine.EndWork.
		/// </summary>
		public void Dispose() { }
		public static string EscapeURL(string s) => Uri.EscapeDataString(s).Replace("%20", "+");
		public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s.Replace("+", " "));
	}

	/// <summary>An x-www-form-urlencoded body built from fields.</summary>
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value))));
	}

	/// <summary>Bundles downloaded by LoadFromCacheOrDownload, kept in persistentDataPath/Cache.</summary>
	public static class Caching
	{
		internal static string Folder => Path.Combine(Application.persistentDataPath, "Cache");
		internal static string FileFor(string url, int version) => Path.Combine(Folder, Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(url))) + "_" + version);
		public static bool ready => true;
		public static bool CleanCache()
		{
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			return true;
		}
	}

	public enum ConnectionTesterStatus { Error = -2, Undetermined = -1, PublicIPIsConnectable = 2, PublicIPPortBlocked = 3, PublicIPNoServerStarted = 4 }

	public static class Network
	{
		/// <summary>Tests nothing: always Undetermined.</summary>
		public static ConnectionTesterStatus TestConnection() => ConnectionTesterStatus.Undetermined;
	}

	/// <summary>The last crash report; tests make one with SetLastReport.</summary>
	public sealed class CrashReport
	{
		public static CrashReport lastReport { get; internal set; }
		public string text { get; private set; }
		public DateTime time { get; private set; }
		public static void SetLastReport(string text, DateTime time) => lastReport = new CrashReport { text = text, time = time };
		public void Remove() { if (lastReport == this) lastReport = null; }
	}
}
