/*
 * Runs the game in the test process and drives it through the text host. The first Start records
 * every settable static field in the game's assembly once the class constructors have run. Each
 * later Start writes those recorded values back, resets the world, optionally wipes the data
 * folder and rebuilds the scene. Tests run one at a time because they share these statics and the
 * single data folder. Run passes each command to the host and returns all of their output as one
 * string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game in this process as Program does (fresh data folder, the game's statics as at start-up)
// and drives it with the text host's commands.
public static class GameDriver
{
    /// <summary>
    /// One folder for the whole test process. Every Start reuses it, and keepData decides whether
    /// it is wiped first.
    /// </summary>
    static readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    static Dictionary<FieldInfo, object> startStatics;

    public static void Start(bool keepData = false)
    {
        // The snapshot is taken only on the first call, so every later Start goes back to true
        // start-up values.
        if (startStatics == null)
        {
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
            startStatics = new Dictionary<FieldInfo, object>();
            foreach (Type type in typeof(Main).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters) continue;
                // Forces the static initialisers to run before reading, so the recorded values are
                // start-up values and not default values.
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!field.IsLiteral && !field.IsInitOnly) startStatics[field] = Copy(field.GetValue(null));
            }
        }
        PlayerLoop.ResetWorld();
        // The stored value is copied again on restore, so a test that edits an array or list in
        // place cannot change the snapshot.
        foreach (var entry in startStatics) entry.Key.SetValue(null, Copy(entry.Value));
        if (!keepData && Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        Directory.CreateDirectory(dataPath);
        // A fixed random seed gives every start the same random sequence.
        UnityEngine.Random.InitState(12345);
        Program.CreateScene();
        Run("wait 300");
    }

    static object Copy(object value)
    {
        // This is a shallow copy: the elements themselves stay shared.
        if (value is Array array) return array.Clone();
        // A generic list is rebuilt through its constructor that takes a collection. Any other
        // value is passed back as it is.
        if (value is System.Collections.IList list && value.GetType().IsGenericType) return Activator.CreateInstance(value.GetType(), list);
        return value;
    }

    public static string Run(params string[] commands)
    {
        var output = new StringWriter();
        foreach (string command in commands) Host.Execute(command, output);
        return output.ToString();
    }

    public static string Screen() => Host.ScreenText();
}
