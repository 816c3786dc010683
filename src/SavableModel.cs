using System;
using System.IO;
using UnityEngine;
using Parse;

/// <summary>
/// DataModels
/// 
/// What are they?
/// 
/// DataModels are subclasses of SavableModel, which are used to make specific types of data serializable locally,
/// as well as on a remote server. They serve somewhat the same function as .NET / ObjectiveC CoreData and RavenDB, in defining specific
/// types of data as well as the methods required to save it and update it. What makes this particular system special is the flexibility
/// offered by the .Net framework, along with the ability to push objects to Parse backend. 
/// 
/// How It Works
/// 
/// SavableModel provides the basic framework on which these models are built, and establishes the major types of methods which should 
/// be implemented by all of the subclasses. The BaseModel provides an extra level of abstraction in the way of DataModels,
/// adding property change notifications and automatic saving to Parse.
/// 
/// Memory Management
/// 
/// Essentially, you only have to keep one reference to the model around to make all of this work. As long as a model is retained somewhere,
/// it will continue to function as expected. 
/// 
/// </summary>

[Serializable]
public abstract class SavableModel
{
	/// <summary>
	/// Serialize and save this instance to the device File System.
	/// </summary>
	abstract public void Save();
}
