// Stand-in for the Parse SDK's server (the game's Parse backend): rows per class in memory, written to "stand-ins/parse-server.json" under Application.persistentDataPath after each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Parse
{
	/// <summary>
	/// The server. Rows are JSON-friendly: long, double, bool, string, lists, objects; pointers
	/// {"__type":"Pointer","className","objectId"}, dates {"__type":"Date","iso"}; "objectId",
	/// "createdAt" and "updatedAt" (ISO strings) are set here; users' passwords are kept as "_hashed_password".
	/// The public members are for tests.
	/// </summary>
	public static class ParseServer
	{
		/// <summary>Held while the store is read or changed.</summary>
		internal static readonly object Gate = new object();
		static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions {
			WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
		static Dictionary<string, List<Dictionary<string, object>>> classes;
		static string installationId, loadedFile;

		/// <summary>The next this many logins fail as with a wrong password.</summary>
		public static int FailNextLogins;

		#region Test helpers
		/// <summary>Copies of the rows of a class, in the stored form.</summary>
		public static IList<IDictionary<string, object>> Rows(string className)
		{
			lock (Gate) return Table(className).Select(r => (IDictionary<string, object>)Clone(r)).ToList();
		}

		/// <summary>Adds a row (client values such as ParseObjects and DateTimes are stored as pointers and dates), or changes the row with the given "objectId"; returns its objectId.</summary>
		public static string PutRow(string className, IDictionary<string, object> row)
		{
			lock (Gate)
			{
				IDictionary<string, object> changes = (IDictionary<string, object>)ParseObject.Encode(row, null);
				return (string)Save(className, Field(changes, "objectId") as string, changes, true)["objectId"];
			}
		}

		/// <summary>Waits for the calls in flight, then deletes every row and the installation id, forgets the signed-in user, and puts the switches back (online, no failing logins).</summary>
		public static void Reset()
		{
			ParseClient.WaitForCalls();
			lock (Gate)
			{
				EnsureLoaded();
				classes.Clear();
				installationId = null;
				FailNextLogins = 0;
				Persist();
			}
			ParseClient.Offline = false;
			ParseUser.LogOut();
		}
		#endregion

		#region Rows
		internal static List<Dictionary<string, object>> Table(string className)
		{
			EnsureLoaded();
			List<Dictionary<string, object>> table;
			if (!classes.TryGetValue(className, out table)) classes[className] = table = new List<Dictionary<string, object>>();
			return table;
		}

		internal static Dictionary<string, object> Get(string className, string objectId)
		{
			return objectId == null ? null : Table(className).Find(r => objectId.Equals(r["objectId"]));
		}

		/// <summary>
		/// Creates a row (objectId null, or create with an unknown id) or changes one (ObjectNotFound when
		/// missing): sets the changed fields, applies {"__op":"Increment","amount"} by adding. An
		/// "_Installation" without id updates the row with its "installationId"; "_User" names are unique.
		/// </summary>
		internal static Dictionary<string, object> Save(string className, string objectId, IDictionary<string, object> changes, bool create = false)
		{
			List<Dictionary<string, object>> table = Table(className);
			Dictionary<string, object> row = Get(className, objectId);
			object device = Field(changes, "installationId");
			if (objectId == null && className == "_Installation" && device != null)
				row = table.Find(r => device.Equals(Field(r, "installationId")));
			if (row == null && objectId != null && !create)
				throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
			if (className == "_User") CheckUser(row, changes);
			string now = Iso(DateTime.UtcNow);
			if (row == null)
			{
				row = new Dictionary<string, object> { { "objectId", objectId ?? NewId(table) }, { "createdAt", now } };
				table.Add(row);
			}
			foreach (KeyValuePair<string, object> kv in changes)
			{
				IDictionary<string, object> op = kv.Value as IDictionary<string, object>;
				if (kv.Key == "objectId" || kv.Key == "createdAt" || kv.Key == "updatedAt") continue;
				if (op != null && "Increment".Equals(Field(op, "__op"))) row[kv.Key] = ParseObject.Add(Field(row, kv.Key), op["amount"]);
				else if (className == "_User" && kv.Key == "password") row["_hashed_password"] = Hash(kv.Value as string);
				else row[kv.Key] = kv.Value;
			}
			row["updatedAt"] = now;
			Persist();
			return row;
		}

		static void CheckUser(Dictionary<string, object> row, IDictionary<string, object> changes)
		{
			object name = Field(changes, "username"), facebook = FacebookId(changes);
			foreach (Dictionary<string, object> other in Table("_User"))
			{
				if (other == row) continue;
				if (name != null && name.Equals(Field(other, "username")))
					throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
				if (facebook != null && facebook.Equals(FacebookId(other)))
					throw new ParseException(ParseException.ErrorCode.AccountAlreadyLinked, "This Facebook account is already linked to another user.");
			}
		}

		static object FacebookId(IDictionary<string, object> user)
		{
			return Field(Field(Field(user, "authData") as IDictionary<string, object>, "facebook") as IDictionary<string, object>, "id");
		}

		internal static void Delete(string className, string objectId)
		{
			Dictionary<string, object> row = Get(className, objectId);
			if (row == null) throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
			Table(className).Remove(row);
			Persist();
		}

		/// <summary>The rows matching q, in stored order, at most max.</summary>
		internal static List<Dictionary<string, object>> Find(ServerQuery q, int max)
		{
			return Table(q.ClassName).Where(r => Matches(r, q)).Take(max).ToList();
		}

		static bool Matches(IDictionary<string, object> row, ServerQuery q)
		{
			return q.Where.All(c => {
				object v = Field(row, c.Key);
				IList<object> list = v as IList<object>;
				if (c.Inner != null) return list != null ? list.Any(x => PointsInto(x, c.Inner)) : PointsInto(v, c.Inner);
				return list != null && !(c.Value is IList<object>) ? list.Any(x => Same(x, c.Value)) : Same(v, c.Value);
			});
		}

		static bool PointsInto(object pointer, ServerQuery q)
		{
			Dictionary<string, object> target = Get(q.ClassName, Field(pointer as IDictionary<string, object>, "objectId") as string);
			return target != null && Matches(target, q);
		}

		/// <summary>Equality of stored values: numbers by value, objects (pointers, dates) and lists by content.</summary>
		static bool Same(object a, object b)
		{
			if (a == null || b == null) return a == null && b == null;
			if ((a is long || a is double) && (b is long || b is double)) return Convert.ToDouble(a) == Convert.ToDouble(b);
			IDictionary<string, object> da = a as IDictionary<string, object>, db = b as IDictionary<string, object>;
			if (da != null && db != null) return da.Count == db.Count && da.All(kv => db.ContainsKey(kv.Key) && Same(kv.Value, db[kv.Key]));
			IList<object> la = a as IList<object>, lb = b as IList<object>;
			if (la != null && lb != null) return la.Count == lb.Count && la.Zip(lb, Same).All(x => x);
			return a.Equals(b);
		}
		#endregion

		#region Values
		internal static object Field(IDictionary<string, object> d, string key)
		{
			object v;
			return d != null && d.TryGetValue(key, out v) ? v : null;
		}

		internal static Dictionary<string, object> Pointer(string className, string objectId)
		{
			return new Dictionary<string, object> { { "__type", "Pointer" }, { "className", className }, { "objectId", objectId } };
		}

		/// <summary>A row as a cloud function returns it: a copy with "__type":"Object" and its "className".</summary>
		internal static Dictionary<string, object> AsObject(string className, Dictionary<string, object> row)
		{
			Dictionary<string, object> o = (Dictionary<string, object>)Clone(row);
			o["__type"] = "Object";
			o["className"] = className;
			return o;
		}

		/// <summary>UTC with milliseconds; a DateTime of unspecified kind counts as UTC.</summary>
		internal static string Iso(DateTime t)
		{
			if (t.Kind == DateTimeKind.Local) t = t.ToUniversalTime();
			return t.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
		}

		/// <summary>An ISO string or a Date object, as a UTC DateTime.</summary>
		internal static DateTime ParseIso(object v)
		{
			IDictionary<string, object> d = v as IDictionary<string, object>;
			return DateTime.Parse((string)(d != null ? d["iso"] : v), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		internal static string Hash(string password)
		{
			return password == null ? null : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
		}

		static string NewId(List<Dictionary<string, object>> table)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			string id;
			do id = new string(Enumerable.Range(0, 10).Select(i => chars[Random.Shared.Next(chars.Length)]).ToArray());
			while (table.Exists(r => id.Equals(r["objectId"])));
			return id;
		}

		static object Clone(object v)
		{
			IDictionary<string, object> d = v as IDictionary<string, object>;
			if (d != null) return d.ToDictionary(kv => kv.Key, kv => Clone(kv.Value));
			IList<object> l = v as IList<object>;
			return l != null ? l.Select(Clone).ToList() : v;
		}
		#endregion

		#region Store file
		static string StoreFile
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, "stand-ins", "parse-server.json"); }
		}

		/// <summary>Loads the store when first used or when the data folder has changed.</summary>
		static void EnsureLoaded()
		{
			if (classes == null || loadedFile != StoreFile) Load();
		}

		/// <summary>Reads the store file of the data folder (empty when there is none).</summary>
		internal static void Load()
		{
			loadedFile = StoreFile;
			classes = new Dictionary<string, List<Dictionary<string, object>>>();
			installationId = null;
			if (!File.Exists(loadedFile)) return;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(loadedFile)))
				{
					Dictionary<string, object> root = (Dictionary<string, object>)FromJson(doc.RootElement);
					installationId = Field(root, "installationId") as string;
					foreach (KeyValuePair<string, object> kv in (Dictionary<string, object>)root["classes"])
						classes[kv.Key] = ((List<object>)kv.Value).Cast<Dictionary<string, object>>().ToList();
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("Parse server store " + loadedFile + " unreadable, starting empty: " + e.Message);
			}
		}

		static object FromJson(JsonElement e)
		{
			long n;
			switch (e.ValueKind)
			{
			case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value));
			case JsonValueKind.Array: return e.EnumerateArray().Select(FromJson).ToList();
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number: return e.TryGetInt64(out n) ? n : (object)e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
			}
		}

		static void Persist()
		{
			Dictionary<string, object> root = new Dictionary<string, object> { { "installationId", installationId }, { "classes", classes } };
			Directory.CreateDirectory(Path.GetDirectoryName(loadedFile));
			File.WriteAllText(loadedFile + ".tmp", JsonSerializer.Serialize(root, JsonOptions));
			File.Move(loadedFile + ".tmp", loadedFile, true);
		}

		/// <summary>This device's installation id, made and stored on first use.</summary>
		internal static string InstallationId()
		{
			EnsureLoaded();
			if (installationId == null)
			{
				installationId = Guid.NewGuid().ToString();
				Persist();
			}
			return installationId;
		}
		#endregion
	}

	/// <summary>
	/// A query as the server runs it: all conditions hold (equal/contains on an encoded value, or the
	/// pointer field points into an inner query's rows).
	/// </summary>
	internal sealed class ServerQuery
	{
		public readonly string ClassName;
		public readonly List<(string Key, object Value, ServerQuery Inner)> Where = new List<(string Key, object Value, ServerQuery Inner)>();
		public readonly HashSet<string> Includes = new HashSet<string>();
		public int Limit = 100;

		public ServerQuery(string className)
		{
			ClassName = className;
		}

		public ServerQuery Equal(string key, object encodedValue)
		{
			Where.Add((key, encodedValue, null));
			return this;
		}
	}
}
