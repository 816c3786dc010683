// Stand-in for the Parse SDK's ParseObject, ParseFile and class/field name attributes: fields in a dictionary, saved to the in-process server (ParseServer).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Parse
{
	/// <summary>
	/// Names the Parse class of a ParseObject subclass (inherited by classes that do not name their own).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class ParseClassNameAttribute : Attribute
	{
		public ParseClassNameAttribute(string className) { ClassName = className; }
		public string ClassName { get; private set; }
	}

	/// <summary>
	/// Names the field behind a subclass property read with GetProperty/SetProperty (default: the property name in lower camel case).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ParseFieldNameAttribute : Attribute
	{
		public ParseFieldNameAttribute(string fieldName) { FieldName = fieldName; }
		public string FieldName { get; private set; }
	}

	/// <summary>
	/// A file kept by the server; here only read back from rows ({"__type":"File","name","url"}).
	/// </summary>
	public class ParseFile
	{
		internal ParseFile(string name, Uri url) { Name = name; Url = url; }
		public string Name { get; private set; }
		public Uri Url { get; private set; }
	}

	/// <summary>
	/// A row of a Parse class on the client: fields set here are sent on SaveAsync (Increment as an
	/// atomic server-side add); objects from queries, logins and cloud calls hold the server's data.
	/// </summary>
	public class ParseObject
	{
		/// <summary>Marks a pending change as "set to the current value" (else it is an increment amount).</summary>
		static readonly object SetOp = new object();
		static readonly ConcurrentDictionary<string, Type> subclasses = new ConcurrentDictionary<string, Type>();
		static readonly ConcurrentDictionary<string, string> fieldNames = new ConcurrentDictionary<string, string>();
		/// <summary>The fields this client last had from the server per "class/objectId" (results, saves), as its object cache.</summary>
		static readonly ConcurrentDictionary<string, Dictionary<string, object>> known = new ConcurrentDictionary<string, Dictionary<string, object>>();

		readonly Dictionary<string, object> data = new Dictionary<string, object>();
		Dictionary<string, object> ops = new Dictionary<string, object>();
		string className;

		protected ParseObject()
		{
			className = NameOf(GetType(), false);
			IsDataAvailable = true;
		}

		public ParseObject(string className)
		{
			this.className = className;
			IsDataAvailable = true;
		}

		public string ClassName { get { return className; } }
		public string ObjectId { get; set; }
		public DateTime? CreatedAt { get; private set; }
		public DateTime? UpdatedAt { get; private set; }
		/// <summary>False for pointers (CreateWithoutData of an object this client has not seen) until their data comes from the server.</summary>
		public bool IsDataAvailable { get; private set; }

		#region Fields
		/// <summary>A missing key throws KeyNotFoundException, as in the SDK: check ContainsKey first.</summary>
		public object this[string key]
		{
			get { lock (data) return data[key]; }
			set { lock (data) { data[key] = value; ops[key] = SetOp; } }
		}

		/// <summary>The field converted to T: numbers between types, enums, lists (List&lt;object&gt; to List&lt;T&gt;/IList&lt;T&gt;).</summary>
		public T Get<T>(string key)
		{
			return ConvertTo<T>(this[key]);
		}

		public bool ContainsKey(string key)
		{
			lock (data) return data.ContainsKey(key);
		}

		public ICollection<string> Keys
		{
			get { lock (data) return data.Keys.ToList(); }
		}

		public void Increment(string key)
		{
			IncrementBy(key, 1L);
		}

		public void Increment(string key, double amount)
		{
			IncrementBy(key, amount);
		}

		void IncrementBy(string key, object amount)
		{
			lock (data)
			{
				object current, op;
				data[key] = Add(data.TryGetValue(key, out current) ? current : null, amount);
				ops[key] = !ops.TryGetValue(key, out op) ? amount : op == SetOp ? SetOp : Add(op, amount);
			}
		}

		/// <summary>For subclass properties: the field named after the calling property, or default(T) when absent.</summary>
		protected T GetProperty<T>([CallerMemberName] string propertyName = null)
		{
			object value;
			lock (data) return data.TryGetValue(FieldOf(propertyName), out value) ? ConvertTo<T>(value) : default(T);
		}

		protected void SetProperty<T>(T value, [CallerMemberName] string propertyName = null)
		{
			this[FieldOf(propertyName)] = value;
		}

		string FieldOf(string property)
		{
			return fieldNames.GetOrAdd(GetType().FullName + "." + property, k => {
				for (Type t = GetType(); t != null; t = t.BaseType)
				{
					PropertyInfo p = t.GetProperty(property, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					ParseFieldNameAttribute a = p == null ? null : p.GetCustomAttribute<ParseFieldNameAttribute>();
					if (a != null) return a.FieldName;
				}
				return char.ToLowerInvariant(property[0]) + property.Substring(1);
			});
		}

		/// <summary>The field or null, without the indexer's exception.</summary>
		internal object Peek(string key)
		{
			object value;
			lock (data) return data.TryGetValue(key, out value) ? value : null;
		}

		bool IsDirty
		{
			get { lock (data) return ops.Count > 0; }
		}
		#endregion

		#region Create and register
		public static T Create<T>() where T : ParseObject
		{
			return (T)NewInstance(NameOf(typeof(T), true), typeof(T));
		}

		public static T CreateWithoutData<T>(string objectId) where T : ParseObject
		{
			return (T)Known(WithoutData(NameOf(typeof(T), true), objectId, typeof(T)));
		}

		public static ParseObject CreateWithoutData(string className, string objectId)
		{
			return Known(WithoutData(className, objectId, null));
		}

		/// <summary>o with the fields the client last had from the server for it, when it has seen it.</summary>
		static ParseObject Known(ParseObject o)
		{
			Dictionary<string, object> fields;
			if (o.ObjectId == null || !known.TryGetValue(o.className + "/" + o.ObjectId, out fields)) return o;
			lock (o.data) foreach (KeyValuePair<string, object> kv in fields) o.data[kv.Key] = kv.Value;
			o.IsDataAvailable = true;
			return o;
		}

		/// <summary>Keeps o's fields as the client's last copy of the server's (under o's lock).</summary>
		static void Remember(ParseObject o)
		{
			if (o.ObjectId != null) known[o.className + "/" + o.ObjectId] = new Dictionary<string, object>(o.data);
		}

		/// <summary>A new client process: nothing seen yet.</summary>
		internal static void ForgetKnown()
		{
			known.Clear();
		}

		/// <summary>Objects of T's [ParseClassName] class coming from the server are then made as T.</summary>
		public static void RegisterSubclass<T>() where T : ParseObject, new()
		{
			subclasses[NameOf(typeof(T), true)] = typeof(T);
		}

		internal static string NameOf(Type type, bool required)
		{
			ParseClassNameAttribute a = type.GetCustomAttribute<ParseClassNameAttribute>(true);
			if (a == null && required) throw new ArgumentException(type + " has no [ParseClassName].");
			return a == null ? null : a.ClassName;
		}

		static ParseObject WithoutData(string className, string objectId, Type want)
		{
			ParseObject o = NewInstance(className, want);
			o.ObjectId = objectId;
			o.IsDataAvailable = false;
			return o;
		}

		/// <summary>An instance of the class registered for className, or of want when the registered one is not a want.</summary>
		static ParseObject NewInstance(string className, Type want)
		{
			Type t;
			if (!subclasses.TryGetValue(className, out t))
				t = className == "_User" ? typeof(ParseUser) : className == "_Installation" ? typeof(ParseInstallation) : null;
			if (want != null && want != typeof(ParseObject) && (t == null || !want.IsAssignableFrom(t))) t = want;
			ParseObject o = t == null ? new ParseObject(className) : (ParseObject)Activator.CreateInstance(t, true);
			o.className = className;
			return o;
		}

		/// <summary>A client object holding a server row (fields of includes come with their data).</summary>
		internal static ParseObject FromRow(string className, IDictionary<string, object> row, ICollection<string> includes, Type want)
		{
			ParseObject o = NewInstance(className, want);
			o.SetServerData(row, includes);
			return o;
		}

		void SetServerData(IDictionary<string, object> row, ICollection<string> includes)
		{
			lock (data)
			{
				data.Clear();
				ops.Clear();
				foreach (KeyValuePair<string, object> kv in row)
				{
					switch (kv.Key)
					{
					case "objectId": ObjectId = (string)kv.Value; break;
					case "createdAt": CreatedAt = ParseServer.ParseIso(kv.Value); break;
					case "updatedAt": UpdatedAt = ParseServer.ParseIso(kv.Value); break;
					case "__type": case "className": break;
					default:
						if (!kv.Key.StartsWith("_")) data[kv.Key] = Decode(kv.Value, includes != null && includes.Contains(kv.Key));
						break;
					}
				}
				IsDataAvailable = true;
				Remember(this);
			}
		}
		#endregion

		#region Save and delete
		sealed class Pending
		{
			public ParseObject Obj;
			public Dictionary<string, object> Ops, Changes;
			public bool Done;
		}

		/// <summary>Saves the changed fields, after any new or changed ParseObjects they hold.</summary>
		public Task SaveAsync()
		{
			return Save(null, null);
		}

		/// <summary>The changes are taken now; on the server, before runs first and after last.</summary>
		internal Task Save(Action before, Action after)
		{
			List<Pending> batch = new List<Pending>();
			try
			{
				Collect(this, batch, new HashSet<ParseObject>(ReferenceEqualityComparer.Instance));
			}
			catch (Exception e)
			{
				Restore(batch);
				return Task.FromException(new ParseException(ParseException.ErrorCode.OtherCause, e.Message, e));
			}
			batch.Reverse();
			return ParseClient.Run(() => {
				if (before != null) before();
				foreach (Pending p in batch)
				{
					Dictionary<string, object> row = ParseServer.Save(p.Obj.className, p.Obj.ObjectId, (IDictionary<string, object>)Resolve(p.Changes));
					p.Obj.Saved(row, p.Ops);
					p.Done = true;
				}
				if (after != null) after();
				return true;
			}, () => Restore(batch));
		}

		/// <summary>Takes o's pending changes into batch, then those of its new or changed children (last first: the batch is saved reversed).</summary>
		static void Collect(ParseObject o, List<Pending> batch, HashSet<ParseObject> seen)
		{
			if (!seen.Add(o)) return;
			List<ParseObject> children = new List<ParseObject>();
			Pending p = new Pending { Obj = o, Changes = new Dictionary<string, object>() };
			lock (o.data)
			{
				foreach (KeyValuePair<string, object> kv in o.ops)
					p.Changes[kv.Key] = kv.Value == SetOp ? Encode(o.data[kv.Key], children)
						: new Dictionary<string, object> { { "__op", "Increment" }, { "amount", kv.Value } };
				p.Ops = o.ops;
				o.ops = new Dictionary<string, object>();
			}
			batch.Add(p);
			for (int i = children.Count - 1; i >= 0; i--)
				if (children[i].ObjectId == null || children[i].IsDirty) Collect(children[i], batch, seen);
		}

		static void Restore(List<Pending> batch)
		{
			foreach (Pending p in batch)
			{
				if (p.Done) continue;
				lock (p.Obj.data)
				{
					foreach (KeyValuePair<string, object> kv in p.Ops)
					{
						object now;
						if (!p.Obj.ops.TryGetValue(kv.Key, out now)) p.Obj.ops[kv.Key] = kv.Value;
						else if (now != SetOp) p.Obj.ops[kv.Key] = kv.Value == SetOp ? SetOp : Add(kv.Value, now);
					}
				}
			}
		}

		/// <summary>Takes the server's id, dates and the results of increments; a saved password is not kept.</summary>
		void Saved(Dictionary<string, object> row, Dictionary<string, object> saved)
		{
			lock (data)
			{
				ObjectId = (string)row["objectId"];
				CreatedAt = ParseServer.ParseIso(row["createdAt"]);
				UpdatedAt = ParseServer.ParseIso(row["updatedAt"]);
				foreach (KeyValuePair<string, object> kv in saved)
					if (kv.Value != SetOp && !ops.ContainsKey(kv.Key)) data[kv.Key] = Decode(row[kv.Key], false);
				if (className == "_User" && !ops.ContainsKey("password")) data.Remove("password");
				Remember(this);
			}
		}

		/// <summary>Deletes the row (ObjectNotFound when there is none); deleting the signed-in user logs out.</summary>
		public Task DeleteAsync()
		{
			return ParseClient.Run(() => {
				ParseServer.Delete(className, ObjectId);
				ParseUser me = ParseUser.CurrentUser;
				if (className == "_User" && me != null && me.ObjectId == ObjectId) ParseUser.LogOut();
				return true;
			});
		}
		#endregion

		#region Encoding
		/// <summary>
		/// A client value in the server's JSON-friendly form. ParseObjects become pointers; when children
		/// is given they are kept as they are (and listed) until Resolve, as they may not have an id yet.
		/// </summary>
		internal static object Encode(object v, List<ParseObject> children)
		{
			if (v == null || v is string || v is bool) return v;
			if (v is Enum) return Convert.ToInt64(v);
			if (v is DateTime) return new Dictionary<string, object> { { "__type", "Date" }, { "iso", ParseServer.Iso((DateTime)v) } };
			if (v is float || v is double || v is decimal) return Convert.ToDouble(v, CultureInfo.InvariantCulture);
			if (v.GetType().IsPrimitive) return Convert.ToInt64(v, CultureInfo.InvariantCulture);
			ParseObject po = v as ParseObject;
			if (po != null)
			{
				if (children == null) return ParseServer.Pointer(po.className, po.ObjectId);
				children.Add(po);
				return po;
			}
			ParseFile file = v as ParseFile;
			if (file != null) return new Dictionary<string, object> { { "__type", "File" }, { "name", file.Name }, { "url", file.Url.ToString() } };
			IDictionary dict = v as IDictionary;
			if (dict != null)
			{
				Dictionary<string, object> r = new Dictionary<string, object>();
				foreach (DictionaryEntry e in dict) r[e.Key.ToString()] = Encode(e.Value, children);
				return r;
			}
			IEnumerable list = v as IEnumerable;
			if (list != null) return list.Cast<object>().Select(x => Encode(x, children)).ToList();
			throw new ArgumentException("A ParseObject field cannot hold a " + v.GetType());
		}

		/// <summary>Encoded value with the ParseObjects kept by Encode made pointers.</summary>
		internal static object Resolve(object v)
		{
			ParseObject po = v as ParseObject;
			if (po != null) return ParseServer.Pointer(po.className, po.ObjectId);
			Dictionary<string, object> d = v as Dictionary<string, object>;
			if (d != null) return d.ToDictionary(kv => kv.Key, kv => Resolve(kv.Value));
			List<object> l = v as List<object>;
			return l != null ? l.Select(Resolve).ToList() : v;
		}

		/// <summary>A server value on the client: pointers become objects of the registered class (with data when included), dates DateTime (UTC).</summary>
		internal static object Decode(object v, bool include)
		{
			IDictionary<string, object> d = v as IDictionary<string, object>;
			if (d == null)
			{
				IList l = v as IList;
				return l != null ? l.Cast<object>().Select(x => Decode(x, include)).ToList() : v;
			}
			switch (ParseServer.Field(d, "__type") as string)
			{
			case "Pointer":
				ParseObject o = WithoutData((string)d["className"], (string)d["objectId"], null);
				Dictionary<string, object> row = include ? ParseServer.Get(o.className, o.ObjectId) : null;
				if (row != null) o.SetServerData(row, null);
				return o;
			case "Object":
				return FromRow((string)d["className"], d, null, null);
			case "Date":
				return ParseServer.ParseIso(d);
			case "File":
				return new ParseFile((string)d["name"], new Uri((string)d["url"]));
			default:
				return d.ToDictionary(kv => kv.Key, kv => Decode(kv.Value, false));
			}
		}

		internal static T ConvertTo<T>(object v)
		{
			return (T)ConvertTo(v, typeof(T));
		}

		static object ConvertTo(object v, Type t)
		{
			if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsInstanceOfType(v)) return v;
			Type u = Nullable.GetUnderlyingType(t) ?? t;
			if (u.IsEnum) return v is string ? Enum.Parse(u, (string)v, true) : Enum.ToObject(u, Convert.ToInt64(v));
			if (v is IConvertible && (u.IsPrimitive || u == typeof(decimal) || u == typeof(string) || u == typeof(DateTime)))
				return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
			IEnumerable items = v as IEnumerable;
			if (items != null && u.IsGenericType && u.GetGenericArguments().Length == 1)
			{
				Type e = u.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
				if (u.IsAssignableFrom(list.GetType()))
				{
					foreach (object x in items) list.Add(ConvertTo(x, e));
					return list;
				}
			}
			throw new InvalidCastException("Cannot convert " + v.GetType() + " to " + t);
		}

		/// <summary>a + b, a long when both are whole-number types, else a double; a missing a counts as 0.</summary>
		internal static object Add(object a, object b)
		{
			if (a == null) return b;
			if ((a is long || a is int) && (b is long || b is int)) return Convert.ToInt64(a) + Convert.ToInt64(b);
			return Convert.ToDouble(a, CultureInfo.InvariantCulture) + Convert.ToDouble(b, CultureInfo.InvariantCulture);
		}
		#endregion
	}
}
