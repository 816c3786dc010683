// Stand-in for the Facebook Unity SDK (Facebook.Unity): no Facebook; a test user set by a test plays the signed-in account, answers come on the next frame.
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	/// <summary>Facebook's front door: init, sign-in, Graph API, sharing.</summary>
	public static class FB
	{
		private static IDictionary<string, object> meFields;

		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		/// <summary>Stand-in hook: signs in the Facebook user a test plays (its "/me" fields); null signs out.</summary>
		public static void SetTestUser(string userId, IDictionary<string, object> fields)
		{
			if (userId == null)
			{
				AccessToken.CurrentAccessToken = null;
				meFields = null;
				return;
			}
			AccessToken.CurrentAccessToken = new AccessToken("stand-in-token-" + userId, userId, DateTime.UtcNow.AddDays(60));
			meFields = new Dictionary<string, object>(fields ?? new Dictionary<string, object>());
			meFields["id"] = userId;
		}

		public static void Init(InitDelegate onInitComplete)
		{
			Later(() => onInitComplete?.Invoke());
		}

		public static void ActivateApp() { }

		/// <summary>Answers as the login dialog would when it closes on the next frame: the token of the test user signed in by then, or a cancelled result.</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Later(() => {
				AccessToken token = AccessToken.CurrentAccessToken;
				callback?.Invoke(token == null
					? new GraphResult("{\"cancelled\":true}", null)
					: new GraphResult(Json.Serialize(new Dictionary<string, object> { { "user_id", token.UserId }, { "access_token", token.TokenString }, { "granted_permissions", new List<string>(permissions ?? new string[0]) } }), null));
			});
		}

		/// <summary>Graph API: "/me" answers the test user's fields; anything else is an error.</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			GraphResult result;
			if (!IsLoggedIn) result = new GraphResult(null, "Not logged in");
			else if (query.Split('?')[0].TrimEnd('/') == "/me" && method == HttpMethod.GET) result = new GraphResult(Json.Serialize(meFields), null);
			else result = new GraphResult(null, "Unsupported Graph API request: " + method + " " + query);
			Later(() => callback?.Invoke(result));
		}

		/// <summary>Logs what is shared, as the share dialog would show it.</summary>
		public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
		{
			Debug.Log("FB.ShareLink shared " + contentURL + " \"" + contentTitle + "\": " + contentDescription + " (image " + photoURL + ")");
			Later(() => callback?.Invoke(new GraphResult("{}", null)));
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
			{
				Later(() => callback?.Invoke(new GraphResult("{}", null)));
			}
		}

		/// <summary>Runs the callback on the next frame, as the SDK answers from its own GameObject.</summary>
		private static void Later(Action callback)
		{
			ComponentFactory.AddComponent<NextFrameCall>().Callback = callback;
		}

		private class NextFrameCall : MonoBehaviour
		{
			public Action Callback;

			private void Update()
			{
				UnityEngine.Object.Destroy(this);
				Callback();
			}
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }

		internal AccessToken(string tokenString, string userId, DateTime expirationTime)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
		}
	}

	#region Results
	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IAppInviteResult : IResult { }
	public interface IShareResult : IResult { }

	/// <summary>Any answer: the raw JSON text, its object form, or an error.</summary>
	internal class GraphResult : ILoginResult, IGraphResult, IAppInviteResult, IShareResult
	{
		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }

		/// <summary>Reads the finished request now: it is disposed once the callback returns.</summary>
		internal GraphResult(WWW result) : this(result.text, result.error) { }

		internal GraphResult(string rawResult, string error)
		{
			RawResult = rawResult;
			Error = error;
			ResultDictionary = Json.Deserialize(rawResult) as Dictionary<string, object>;
		}

		public override string ToString()
		{
			return Error != null ? "Error: " + Error : RawResult;
		}
	}
	#endregion

	#region SDK internals used by AsyncRequestString
	internal static class ComponentFactory
	{
		private static GameObject facebookObject;

		/// <summary>Adds T to the SDK's one hidden GameObject (made again if it was destroyed).</summary>
		internal static T AddComponent<T>() where T : MonoBehaviour
		{
			if (facebookObject == null)
			{
				facebookObject = new GameObject("UnityFacebookSDKPlugin");
			}
			return facebookObject.AddComponent<T>();
		}
	}

	internal static class Constants
	{
		internal static string GraphApiUserAgent { get { return "FBUnitySDK/stand-in"; } }
	}
	#endregion
}
