/// <summary>
/// Holds a file's name and URL as plain strings. It is built either from a Parse.ParseFile, whose
/// Url is converted with ToString, or from two given strings, and both values can be set afterwards
/// through properties.
/// </summary>
public class SerializedParseFile
	{
		public const string TypeIdentifier = "SerializedParseFile";
		public SerializedParseFile (Parse.ParseFile parseFile)
		{
			name = parseFile.Name;
			url = parseFile.Url.ToString();
		}

		
		public SerializedParseFile (string myName, string myUrl)
		{
			name = myName;
			url = myUrl;
		}

		private string url;
		public string Url {
			get {
				return url;
			}
			set {
				url = value;
			}
		}

		private string name;
		public string Name {
			get {
				return name;
			}
			set {
				name = value;
			}
		}

		public override string ToString ()
		{
			return string.Format ("[SerializedParseFile: Url={0}, Name={1}]", Url, Name);
		}
	}
