using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Persisted generated history for TestApiController, kept under a fixed file name so it survives
/// restarts.
/// </summary>
[Serializable]
public class TestApiModel : SavableModel {
    /// String value representing the test api data file name
    public const string TestApiDataFilename = "test-api-random-data";

    /// Full list of generated step records
    public List<object> Activites;

    public static TestApiModel Load() {
        return ObjectSerializer.Load<TestApiModel>(TestApiDataFilename);
    }

    /// <summary>
    /// Overwrites the previous file under the same name.
    /// </summary>
    public override void Save() {
        ObjectSerializer.Save(this, TestApiDataFilename);
    }
}
