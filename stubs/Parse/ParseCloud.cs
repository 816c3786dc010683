// Stand-in for the Parse SDK's ParseCloud: calls the in-process server's cloud functions (the [CloudFunction] methods of this class).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Handler = System.Func<System.Collections.Generic.IDictionary<string, object>, Parse.ParseUser, object>;

namespace Parse
{
	/// <summary>
	/// Marks a static method (IDictionary&lt;string, object&gt; payload, ParseUser caller) -> object of ParseCloud
	/// as the cloud function of that name: "writeEvent:&lt;type&gt;", "query:&lt;name&gt;" or a plain function name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	internal sealed class CloudFunctionAttribute : Attribute
	{
		public CloudFunctionAttribute(string name) { Name = name; }
		public string Name { get; private set; }
	}

	public static partial class ParseCloud
	{
		/// <summary>
		/// The server's cloud functions by name (see CloudFunctionAttribute); tests may add or replace entries.
		/// A function gets the call's payload in the stored form and the signed-in user, runs on the server
		/// (holding its lock) and returns a result in the stored form (rows through ParseServer.AsObject).
		/// </summary>
		public static readonly ConcurrentDictionary<string, Handler> Handlers = Discover();

		static ConcurrentDictionary<string, Handler> Discover()
		{
			ConcurrentDictionary<string, Handler> found = new ConcurrentDictionary<string, Handler>();
			foreach (MethodInfo m in typeof(ParseCloud).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				foreach (CloudFunctionAttribute a in m.GetCustomAttributes<CloudFunctionAttribute>())
					found[a.Name] = (Handler)m.CreateDelegate(typeof(Handler));
			return found;
		}

		/// <summary>
		/// "writeEvent" {type, payload} and "query" {name, payload} go to the function "writeEvent:type" /
		/// "query:name" with payload; other names get all parameters. Unknown functions and failures fault
		/// with ScriptFailed; the result comes back converted to T (rows as the registered subclass).
		/// </summary>
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			ParseUser caller = ParseUser.CurrentUser;
			return ParseClient.Run(() => {
				IDictionary<string, object> p = (IDictionary<string, object>)ParseObject.Encode(parameters ?? new Dictionary<string, object>(), null);
				string key = name;
				if (name == "writeEvent" || name == "query")
				{
					key = name + ":" + ParseServer.Field(p, name == "query" ? "name" : "type");
					p = ParseServer.Field(p, "payload") as IDictionary<string, object>;
				}
				Handler handler;
				if (!Handlers.TryGetValue(key, out handler))
					throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + key + "\"");
				object result;
				try
				{
					result = handler(p, caller);
				}
				catch (Exception e) when (!(e is ParseException))
				{
					throw new ParseException(ParseException.ErrorCode.ScriptFailed, e.Message, e);
				}
				return ParseObject.ConvertTo<T>(ParseObject.Decode(result, false));
			});
		}
	}
}
