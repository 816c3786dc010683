/*
 * Keeps an in-memory cache of proxy objects keyed by object id and persists it to one file under
 * the persistent data path. Save turns each cached object into a JSON string and writes a count
 * followed by those strings. Load reads that layout back, parses each string into a dictionary,
 * and rebuilds objects through the proxy class's factory, re-adding them to the cache. Lookups
 * read the cache by id or by class name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.MiniJSON;
using Parse;
using UnityEngine;

public static class ParseSerializeObject {
	public static string StoragePathAndFilename = Application.persistentDataPath+Path.DirectorySeparatorChar+"ParseData.gd";
	private static Dictionary<string, ParseProxyObject> ParseObjectCache = new Dictionary<string, ParseProxyObject>();

	public static void Save(){
		SerializeBinary();
	}
	
	public static void Load(){
		DeserializeBinary();
	}

	public static ParseProxyObject GetParseObject(string objectId){
		Debug.LogWarning("Grabbing cached parse object: "+objectId);
		if(objectId == null) return null;
		if(ParseObjectCache.ContainsKey(objectId)){
			return ParseObjectCache[objectId];
		}
		return null;
	}

	public static List<ParseProxyObject> GetParseObjectsByClassName(string className){
		List<ParseProxyObject> output = new List<ParseProxyObject>();
		// Iterates over a snapshot of the cache values, and an unknown class name yields an empty
		// list.
		List<ParseProxyObject> parseObjects = new List<ParseProxyObject>(ParseObjectCache.Values);
		foreach(ParseProxyObject parseObject in parseObjects){
			if(parseObject.ClassName == className){
				output.Add(parseObject);
			}
		}
		return output;
	}

	public static bool AddUniqueObject(ParseProxyObject objectToAdd){
		// The indexer replaces any entry that already has the same id instead of throwing, so
		// reloading an id overwrites the cached object.
		ParseObjectCache[objectToAdd.ObjectId] = objectToAdd;
		return true;
	}

	private static List<string> SerializeParseObjectsToJson(){
		List<string> jsonData = new List<string>();
		List<ParseProxyObject> parseObjects = new List<ParseProxyObject>(ParseObjectCache.Values);
		foreach(ParseProxyObject parseObject in parseObjects){
			if(parseObject != null){
				jsonData.Add(parseObject.SerializeToJson());
			}else{
				Debug.LogWarning("Not saving parse object "+parseObject.ObjectId+" because it isn't a proxy object");
			}
		}
		return jsonData;
	}

    
	private static void SerializeBinary(){
		List<string> jsonData = SerializeParseObjectsToJson();
        FileStream file = File.Create(StoragePathAndFilename);
		BinaryWriter writer = new BinaryWriter(file);
		// The leading count tells DeserializeBinary how many length-prefixed strings follow.
		writer.Write(jsonData.Count);
		foreach(string json in jsonData){
			writer.Write(json);
		}
		writer.Close();
	}

	

	private static void ConstructObjectFromDictionary(Dictionary<string, object> dict){
		// An entry missing either key, or one whose class name the factory turns into null, is
		// skipped without any error.
		if(dict.ContainsKey("ObjectId") && dict.ContainsKey("ClassName")){
			ParseProxyObject newProxyObject = ParseProxyObject.CreateDerivedParseClass(dict["ClassName"] as string, dict["ObjectId"] as string);
			if(newProxyObject != null){
				newProxyObject.PopulateDataFromDictionary(dict);
				AddUniqueObject(newProxyObject);
			}
		}
	}

	private static void DeserializeBinary(){
		if(File.Exists( StoragePathAndFilename )){
			FileStream file = File.Open(StoragePathAndFilename, FileMode.Open);
			BinaryReader reader = new BinaryReader(file);
			List<string> jsonList = new List<string>();
			// Reads the count-then-strings layout that SerializeBinary writes, and all strings are
			// read and the file closed before any object is built.
			int count = reader.ReadInt32();
			for(int i = 0; i < count; i++){
				jsonList.Add(reader.ReadString());
			}
        	reader.Close();

			foreach(string serialized in jsonList){
				Dictionary<string, object> dict = Json.Deserialize(serialized) as Dictionary<string, object>;			
				ConstructObjectFromDictionary(dict);
			}
		}
	}		
}
