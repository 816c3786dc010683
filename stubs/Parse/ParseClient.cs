// Stand-in for the Parse SDK's client set-up and errors: calls run one after another on worker threads against the in-process server, and fault while ParseClient.Offline is set.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
	public static class ParseClient
	{
		static readonly object queueLock = new object();
		static Task queue = Task.CompletedTask;

		/// <summary>Stand-in switch: while true the device is offline and every call faults with ConnectionFailed.</summary>
		public static volatile bool Offline;

		/// <summary>Starts the client (nothing seen from the server yet): (re)loads the server's store from the data folder.</summary>
		public static void Initialize(string applicationId, string dotnetKey)
		{
			ParseObject.ForgetKnown();
			lock (ParseServer.Gate) ParseServer.Load();
			Debug.Log("Parse stand-in initialized for " + applicationId + ": store in " + Application.persistentDataPath);
		}

		/// <summary>Blocks until every call made so far has finished.</summary>
		internal static void WaitForCalls()
		{
			Task last;
			lock (queueLock) last = queue;
			last.ContinueWith(_ => { }).Wait();
		}

		/// <summary>
		/// Runs work off the calling thread after the calls before it, holding the server's lock.
		/// Faults are ParseExceptions (others are wrapped as OtherCause); onFail runs first.
		/// </summary>
		internal static Task<T> Run<T>(Func<T> work, Action onFail = null)
		{
			lock (queueLock)
			{
				Engine.BeginWork();
				Task<T> task = queue.ContinueWith(_ => {
					try
					{
						if (Offline) throw new ParseException(ParseException.ErrorCode.ConnectionFailed, "The device is offline.");
						lock (ParseServer.Gate) return work();
					}
					catch (Exception e)
					{
						if (onFail != null) onFail();
						if (e is ParseException) throw;
						throw new ParseException(ParseException.ErrorCode.OtherCause, e.Message, e);
					}
					finally
					{
						Engine.EndWork();
					}
				}, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
				queue = task;
				return task;
			}
		}
	}

	public class ParseException : Exception
	{
		/// <summary>The Parse error codes met here.</summary>
		public enum ErrorCode
		{
			OtherCause = -1,
			ConnectionFailed = 100,
			ObjectNotFound = 101,
			ScriptFailed = 141,
			UsernameMissing = 200,
			PasswordMissing = 201,
			UsernameTaken = 202,
			AccountAlreadyLinked = 208,
			InvalidSessionToken = 209
		}

		public ParseException(ErrorCode code, string message, Exception cause = null) : base(message, cause)
		{
			Code = code;
		}

		public ErrorCode Code { get; private set; }
	}

	/// <summary>
	/// The scene component that starts Parse; subclasses set the keys and call base.Awake().
	/// </summary>
	public class ParseInitializeBehaviour : MonoBehaviour
	{
		public string applicationID;
		public string dotnetKey;

		public virtual void Awake()
		{
			ParseClient.Initialize(applicationID, dotnetKey);
		}
	}
}
