/// <summary>
/// Wraps PlayerPrefs to save, wipe and read stored login details. The username, password and
/// last-login time are each created and written to PlayerPrefs on first read if absent. Pending
/// PlayerPrefs changes are flushed to disk whenever the app loses focus while this component is
/// active, and save can also be called directly.
/// </summary>
public class LocalData : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Times are written in this format with the invariant culture and parsed back with the same
    /// pair, keeping milliseconds; any other stored text makes ParseExact throw.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

    public static void save() {
        UnityEngine.PlayerPrefs.Save();
    }

    void OnApplicationFocus( bool didFocus ) {
        if ( !didFocus ) {
            save();
        }
    }

    public static void delete() {
        UnityEngine.PlayerPrefs.DeleteAll();
    }

    private static class PlayerPrefsKeys
    {
        public static string Username = "username";
        public static string Password = "password";
        public static string LastLogin = "LastUserLogin";
    }

	public static System.DateTime UTCLastLogin {
		get {
			System.DateTime returnValue;

			if(UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKeys.LastLogin))
			{
				returnValue = System.DateTime.ParseExact(UnityEngine.PlayerPrefs.GetString(PlayerPrefsKeys.LastLogin), DateFormat, System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				// With no stored value the current UTC time is returned and also written through
				// the setter, so the first read defines the last-login time.
				returnValue = System.DateTime.UtcNow;
				UTCLastLogin = returnValue;
			}

			return returnValue;
		}

		set {
			UnityEngine.PlayerPrefs.SetString(PlayerPrefsKeys.LastLogin, value.ToString(DateFormat, System.Globalization.CultureInfo.InvariantCulture));
		}
	}

    public static string Username 
    {
        get
        {
            string returnValue;

            if ( UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKeys.Username) )
            {
                returnValue = UnityEngine.PlayerPrefs.GetString(PlayerPrefsKeys.Username);
            }
            else
            {
                // The username is the Md5Sum of a fresh GUID, so an install without the key gets a
                // new random name.
                returnValue = StringService.Md5Sum(System.Guid.NewGuid().ToString());
                UnityEngine.PlayerPrefs.SetString(PlayerPrefsKeys.Username, returnValue);
            }

            return returnValue;
        }
    }

    public static string Password 
    {
        get
        {
            string returnValue;

            if(UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKeys.Password))
            {
                returnValue = UnityEngine.PlayerPrefs.GetString(PlayerPrefsKeys.Password);
            }
            else
            {
                // Unlike the username, this input is not random: it is the device's unique
                // identifier followed by the literal password suffix.
                returnValue = StringService.Md5Sum(UnityEngine.SystemInfo.deviceUniqueIdentifier + @"password");
                UnityEngine.PlayerPrefs.SetString(PlayerPrefsKeys.Password, returnValue);
            }

            return returnValue;
        }
    }

    public static void PrintLastLogin() {
        // Reading UTCLastLogin here stores the current time if none was saved yet.
        UnityEngine.Debug.LogWarning("Last login time was: " + UTCLastLogin.ToString(DateFormat));
    } // func

} // class
