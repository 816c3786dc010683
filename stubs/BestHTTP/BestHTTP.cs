// Stand-in for BestHTTP: real requests through HttpClient (hosts mapped by Stubs.HostMap), off the main thread; callbacks on the main thread at the next frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

	public class HTTPRequest
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		private List<KeyValuePair<string, string>> fields;

		private readonly Uri uri;
		private readonly HTTPMethods method;
		private readonly OnRequestFinishedDelegate callback;

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			this.uri = uri;
			method = methodType;
			this.callback = callback;
		}

		public void SetHeader(string name, string value) { headers[name] = value; }

		/// <summary>A form field: the body becomes application/x-www-form-urlencoded.</summary>
		public void AddField(string fieldName, string value)
		{
			if (fields == null) fields = new List<KeyValuePair<string, string>>();
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		/// <summary>Sends in the background; the callback gets the response, or null when the request could not be made.</summary>
		public HTTPRequest Send()
		{
			MainThreadQueue.Ensure();
			Engine.BeginWork();
			Task.Run(async () =>
			{
				HTTPResponse response = null;
				try
				{
					response = await Transfer();
				}
				catch (Exception e)
				{
					MainThreadQueue.Post(() => Debug.LogWarning("BestHTTP: " + method + " " + uri + " failed: " + e.Message));
				}
				MainThreadQueue.Post(() => callback?.Invoke(this, response));
				Engine.EndWork();
			});
			return this;
		}

		private async Task<HTTPResponse> Transfer()
		{
			var message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), Stubs.HostMap.Resolve(uri.ToString()));
			if (fields != null) message.Content = new FormUrlEncodedContent(fields);
			foreach (KeyValuePair<string, string> h in headers)
			{
				if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
				{
					message.Content.Headers.Remove(h.Key);
					message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			}
			using (HttpResponseMessage answer = await client.SendAsync(message))
			{
				return new HTTPResponse((int)answer.StatusCode, await answer.Content.ReadAsByteArrayAsync());
			}
		}
	}

	public class HTTPResponse
	{
		public int StatusCode { get; private set; }
		public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }
		public byte[] Data { get; private set; }
		public string DataAsText { get { return Encoding.UTF8.GetString(Data); } }

		internal HTTPResponse(int statusCode, byte[] data)
		{
			StatusCode = statusCode;
			Data = data;
		}
	}

	/// <summary>The hidden object that runs finished requests' callbacks on the main thread.</summary>
	internal sealed class MainThreadQueue : MonoBehaviour
	{
		private static MainThreadQueue runner;
		private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

		/// <summary>Called on the main thread when a request is sent.</summary>
		internal static void Ensure()
		{
			if (runner != null) return;
			// A new scene (or none yet): answers meant for the old one are dropped.
			while (queue.TryDequeue(out Action stale)) { }
			runner = new GameObject("[BestHTTP]").AddComponent<MainThreadQueue>();
		}

		internal static void Post(Action action) { queue.Enqueue(action); }

		private void Update()
		{
			Action action;
			while (queue.TryDequeue(out action))
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}
