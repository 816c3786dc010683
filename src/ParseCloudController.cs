/*
 * Wraps Parse cloud function calls, query finds and single-object gets so that each result task
 * reaches an optional callback. Each helper starts an async Parse task and attaches a continuation
 * that logs faults. The continuation then hands the task itself to the callback, either directly
 * on the continuation's thread or queued through ParseProcessQueue to the main thread. Start
 * initializes ParseProcessQueue, whose QueueOnMainThread the main-thread option uses.
 */
using Parse;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class ParseCloudController : MonoBehaviour {

	/// <summary>
	/// Callbacks receive the whole task, so they should check IsFaulted and IsCanceled before
	/// reading Result, which throws on a faulted task.
	/// </summary>
	public delegate void CloudCallback<T>(Task<T> response = null);
	public delegate void GetCallback<T>(Task<T> response = null);
	public delegate void QueryCallback<T>(Task<IEnumerable<T>> response = null);

	void Start() {
		ParseProcessQueue.Initialize();
	}

	public static void CallParseWriteController<T>(string writeController, Dictionary<string, object> payload = null, CloudCallback<T> callback = null, bool callbackInMainThread = true) {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		// Every write goes to the one cloud function "writeEvent", with the controller name under
		// "type" and the payload, which may be null, under "payload".
		parameters.Add("type", writeController);
		parameters.Add("payload", payload);

		Task<T> eventTask = ParseCloud.CallFunctionAsync<T>("writeEvent", parameters);
										
		Action<Task<T>> taskAction = t => {
			if( t.IsFaulted ) {
				foreach (var e in t.Exception.InnerExceptions) {
					// A network failure may come as another exception, with no Parse code.
					ParseException parseError = e as ParseException;
					Debug.LogWarning("---------------" + writeController + ": Error message " + e.Message);
					Debug.LogWarning("---------------" + writeController + ": Error code: " + (parseError != null ? parseError.Code.ToString() : e.GetType().Name));
				}
			}

			// A cancelled write stops here, so its callback never runs, while a faulted write is
			// logged and still passed on.
			if (t.IsCanceled) {
				return;
			}

			if (callbackInMainThread) {
				ParseProcessQueue.QueueOnMainThread(() => {
					if (callback != null) {
						callback (t);
					}
				});
			} else {
				if (callback != null) {
					callback (t);
				}
			}
		};

		// The continuation is attached with no scheduler, so the off-main-thread path calls back
		// from whatever thread runs the continuation.
		eventTask.ContinueWith(taskAction);
	}

	public static void CallParseReadController<T>(string readController, Dictionary<string, object> payload = null, CloudCallback<T> callback = null, bool callbackInMainThread = true) { 

		Dictionary<string, object> parameters = new Dictionary<string, object>();
		// Reads go to the cloud function "query" with the name under "name". Faults are logged as
		// errors, and cancelled tasks still reach the callback.
		parameters.Add("name", readController);
		parameters.Add("payload", payload);

		Task<T> eventTask = ParseCloud.CallFunctionAsync<T>("query", parameters);
		
		Action<Task<T>> taskAction = t => {
			if( t.IsFaulted ) {
				foreach (var e in t.Exception.InnerExceptions) {
					Debug.LogError("---------------" + readController + ": Error message " + e.Message);
				}
			}
			
			if (callbackInMainThread) {
				ParseProcessQueue.QueueOnMainThread(() => {
					if (callback != null) {
						callback (t);
					}
				});
			} else {
				if (callback != null) {
					callback (t);
				}
			}
		};
		
		eventTask.ContinueWith(taskAction);
	}

	public static void ParseQueryWithCallback<T>(ParseQuery<T> query, QueryCallback<T> callback = null, bool callbackInMainThread = true) where T : ParseObject {
		Task<IEnumerable<T>> eventTask = query.FindAsync();
		Action<Task<IEnumerable<T>>> taskAction = t => {
			if (t.IsFaulted) {
				Debug.LogWarning("Query Failed!!! " + query.GetType());
				
				foreach (var e in t.Exception.InnerExceptions) {
					ParseException parseError = e as ParseException;
					Debug.LogWarning ("Error (" + (parseError != null ? parseError.Code.ToString() : e.GetType().Name) + "): " + e.Message);
				}
				// A failed find returns after logging, so the callback never receives a faulted
				// find.
				return;
			}
			
			if (callbackInMainThread) {
				ParseProcessQueue.QueueOnMainThread(() => {
					if (callback != null) {
						callback (t);
					}
				});
			} else {
				if (callback != null) {
					callback (t);
				}
			}
		};
		
		eventTask.ContinueWith(taskAction);
	}

	/// <summary>
	/// Unlike the other helpers, this defaults to calling back off the main thread. A faulted get
	/// is logged and still reaches the callback.
	/// </summary>
	public static void ParseGetWithCallback<T>(ParseQuery<T> query, string objectId, GetCallback<T> callback = null, bool callbackInMainThread = false) where T : ParseObject {

		Task<T> eventTask = query.GetAsync(objectId);
		
		Action<Task<T>> taskAction = t => {
			if (t.IsFaulted) {
				// Only the first inner exception's message is logged here.
				Debug.LogWarning("Get Failed!!! " + objectId + ": " + t.Exception.InnerException.Message);
			}

			if (callbackInMainThread) {
				ParseProcessQueue.QueueOnMainThread(() => {
					if (callback != null) {
						callback (t);
					}
				});
			} else {
				if (callback != null) {
					callback (t);
				}
			}
		};
		
		eventTask.ContinueWith(taskAction);
	}

}
