using UnityEngine;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

/// <summary>
/// This class serializes .NET object using Binary Formatters
/// therefore supporting any serializable .NET object, including
/// all the basic block for all savable objects: List, Dictionary and Queue.
/// </summary>
public static class ObjectSerializer
{
    /// <summary>
    /// Save file name prefix of the application.
    /// Save file path is 'persistentDataPath' which is mapped differently
    /// for each specific type of platform being used.
    /// </summary>
	public static readonly string SerializationFileNamePrefix = Application.persistentDataPath + Path.DirectorySeparatorChar + "hm-save-file.";

    /// <summary>
    /// Serializes and saves the specified object using the BinaryFormatter
    /// </summary>
    /// <typeparam name="T">The generic Type</typeparam>
    /// <param name="obj">The object to save</param>
    /// <param name="fileName">The file name</param>
	public static void Save<T>(T obj, string fileName) where T : SavableModel
    {
        // File.Create replaces any existing save. An exception while serializing reaches the
        // caller.
        using (Stream saveFileStream = File.Create(SerializationFileNamePrefix + fileName))
        {
            new BinaryFormatter().Serialize(saveFileStream, obj);
        }
    }

    /// <summary>
    /// Loads and deserializes the specified objects using the BinaryFormatter
    /// </summary>
    /// <typeparam name="T">The generic Type</typeparam>
    /// <param name="fileName">The file name</param>
    /// <returns>returns the specified object of type T</returns>
	public static T Load<T>(string fileName) where T : SavableModel
    {
        // A fileName of "player" becomes persistentDataPath, a separator, then
        // "hm-save-file.player".
        fileName = SerializationFileNamePrefix + fileName;

	    T savableObject = null;
        
		try
		{
            using (Stream openFileStream = File.Open(fileName, FileMode.Open))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                savableObject = (T)binaryFormatter.Deserialize(openFileStream);
                openFileStream.Close();
            }
	    }
		catch(System.Exception e)
		{
			Debug.LogWarning("Error deserializing file: " + e.Message);
			
			// Delete invalid save file
			if (File.Exists(fileName))
            {    
				Debug.Log("Deleting unreadable serialization file.");
                HMMixpanel.SendError("Invalid deserialization file.", string.Empty);
                File.Delete(fileName);
            }
	     }	

	   return savableObject;
    }


    /// <summary>
    /// Deletes a file with the specified file name.
    /// </summary>
    /// <param name="fileName">The file name.</param>
    public static void DeleteSerializationFile(string fileName)
    {
        new Assert(fileName).IsNotNull();

        string fullFileName = SerializationFileNamePrefix + fileName;

        Debug.LogWarning(string.Format("Deleting file: {0}", fullFileName));

        // Failures are logged and reported rather than thrown. File.Delete does not throw for a
        // file that is absent.
        try
        {
            File.Delete(fullFileName);
        }
        catch (System.Exception e)
        {
            string message = "Unable to delete file: " + fullFileName + "\n" + e.Message;
            Debug.LogError(message);
            HMMixpanel.SendError(message, string.Empty);
        }
    }
}
