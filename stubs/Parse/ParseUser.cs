// Stand-in for the Parse SDK's users, installation and Facebook linking: accounts are "_User" rows of the in-process server; the signed-in user is kept in memory.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
	/// <summary>
	/// An account ("_User"): sign up, log in (the result is of the registered "_User" subclass) and log out.
	/// </summary>
	[ParseClassName("_User")]
	public class ParseUser : ParseObject
	{
		static volatile ParseUser current;

		/// <summary>The signed-in user, or null.</summary>
		public static ParseUser CurrentUser
		{
			get { return current; }
		}

		public static ParseQuery<ParseUser> Query
		{
			get { return new ParseQuery<ParseUser>(); }
		}

		public string Email
		{
			get { return GetProperty<string>(); }
			set { SetProperty(value); }
		}

		/// <summary>Creates the account ("username", "password" required; UsernameTaken when the name is in use) and signs it in.</summary>
		public Task SignUpAsync()
		{
			string name = Peek("username") as string, password = Peek("password") as string;
			return Save(() => {
				if (string.IsNullOrEmpty(name)) throw new ParseException(ParseException.ErrorCode.UsernameMissing, "Cannot sign up user with an empty name.");
				if (string.IsNullOrEmpty(password)) throw new ParseException(ParseException.ErrorCode.PasswordMissing, "Cannot sign up user with an empty password.");
			}, () => current = this);
		}

		/// <summary>Signs in; faults with ObjectNotFound "invalid login parameters" on a wrong name or password (or a failure ParseServer.FailNextLogins asks for).</summary>
		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			return ParseClient.Run(() => {
				string hash = ParseServer.Hash(password);
				Dictionary<string, object> row = ParseServer.Table("_User").Find(r =>
					Equals(ParseServer.Field(r, "username"), username) && Equals(ParseServer.Field(r, "_hashed_password"), hash));
				if (ParseServer.FailNextLogins > 0)
				{
					ParseServer.FailNextLogins--;
					row = null;
				}
				if (row == null) throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "invalid login parameters");
				ParseUser user = (ParseUser)FromRow("_User", row, null, typeof(ParseUser));
				current = user;
				return user;
			});
		}

		public static void LogOut()
		{
			current = null;
		}
	}

	/// <summary>
	/// This device's registration for pushes ("_Installation"); saving it updates the row with the same "installationId".
	/// </summary>
	[ParseClassName("_Installation")]
	public class ParseInstallation : ParseObject
	{
		static ParseInstallation current;

		/// <summary>One per data folder: its "installationId" is kept in the store file.</summary>
		public static ParseInstallation CurrentInstallation
		{
			get
			{
				lock (ParseServer.Gate)
				{
					string id = ParseServer.InstallationId();
					if (current == null || !id.Equals(current.Peek("installationId")))
					{
						current = new ParseInstallation();
						current["installationId"] = id;
					}
					return current;
				}
			}
		}

		public static ParseQuery<ParseInstallation> Query
		{
			get { return new ParseQuery<ParseInstallation>(); }
		}
	}

	/// <summary>
	/// Links a user to a Facebook account through the user's "authData.facebook".
	/// </summary>
	public static class ParseFacebookUtils
	{
		public static bool IsLinked(ParseUser user)
		{
			IDictionary<string, object> auth = user.Peek("authData") as IDictionary<string, object>;
			return auth != null && auth.ContainsKey("facebook");
		}

		/// <summary>Stores the link on the user and saves it (AccountAlreadyLinked when another user has this Facebook id).</summary>
		public static Task LinkAsync(ParseUser user, string facebookId, string accessToken, DateTime expiration)
		{
			user["authData"] = new Dictionary<string, object> {
				{ "facebook", new Dictionary<string, object> { { "id", facebookId }, { "access_token", accessToken }, { "expiration_date", ParseServer.Iso(expiration) } } }
			};
			return user.SaveAsync();
		}
	}
}
