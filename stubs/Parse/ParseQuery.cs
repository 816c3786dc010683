// Stand-in for the Parse SDK's ParseQuery<T>: the conditions are kept and run against the in-process server's rows.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
	/// <summary>
	/// A query on T's class (its [ParseClassName]); results are fresh objects of the registered subclass.
	/// </summary>
	public class ParseQuery<T> where T : ParseObject
	{
		internal readonly ServerQuery Server;

		public ParseQuery()
		{
			Server = new ServerQuery(ParseObject.NameOf(typeof(T), true));
		}

		/// <summary>The field equals value; for an array field, the array holds value. ParseObjects compare as pointers.</summary>
		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			Server.Equal(key, ParseObject.Encode(value, null));
			return this;
		}

		/// <summary>The pointer field points to a row matching query.</summary>
		public ParseQuery<T> WhereMatchesQuery<TOther>(string key, ParseQuery<TOther> query) where TOther : ParseObject
		{
			Server.Where.Add((key, null, query.Server));
			return this;
		}

		/// <summary>The objects this pointer (or array of pointers) field points to come back with their data.</summary>
		public ParseQuery<T> Include(string key)
		{
			Server.Includes.Add(key);
			return this;
		}

		public ParseQuery<T> Limit(int count)
		{
			Server.Limit = count;
			return this;
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			return ParseClient.Run(() => (IEnumerable<T>)ParseServer.Find(Server, Server.Limit).Select(Make).ToList());
		}

		/// <summary>Faults with ObjectNotFound "No results matched the query." when nothing matches.</summary>
		public Task<T> FirstAsync()
		{
			return ParseClient.Run(() => Make(One(ParseServer.Find(Server, 1), "No results matched the query.")));
		}

		public Task<T> GetAsync(string objectId)
		{
			return ParseClient.Run(() => Make(One(ParseServer.Find(Server, int.MaxValue).FindAll(r => Equals(r["objectId"], objectId)), "Object not found.")));
		}

		static Dictionary<string, object> One(List<Dictionary<string, object>> rows, string message)
		{
			if (rows.Count == 0) throw new ParseException(ParseException.ErrorCode.ObjectNotFound, message);
			return rows[0];
		}

		T Make(Dictionary<string, object> row)
		{
			return (T)ParseObject.FromRow(Server.ClassName, row, Server.Includes, typeof(T));
		}
	}
}
