/*
 * Holds a static array of prefab GameObjects and looks entries up by exact name. One of the two
 * Initialize overloads fills the array, either from a given object array or from every GameObject
 * in an asset bundle file, and it must run before any lookup. Each lookup scans the array in order
 * and uses the first match.
 */
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class PrefabManager : MonoBehaviour 
{
    /// <summary>
    /// Each Initialize call replaces the whole array, and every lookup method reads it.
    /// </summary>
    private static GameObject[] prefabLibrary;

    public static void Initialize(UnityEngine.Object[] objectsToLoad)
    {
        prefabLibrary = new GameObject[objectsToLoad.Length];
        for (int a = 0; a < objectsToLoad.Length; a++)
        {
            // Each element must be a GameObject, because the explicit cast throws for any other
            // object type.
            prefabLibrary[a] = (GameObject)objectsToLoad[a];
        }
    }
    public static void Initialize(string pathToPrefabs)
    {
        prefabLibrary = AssetBundle.LoadFromFile(pathToPrefabs).LoadAllAssets<GameObject>();
    }
    /// <summary>
    /// Returns the first prefab whose name matches exactly, or null when none does.
    /// </summary>
    public static GameObject GetPrefab(string nameToGet)
    {
        foreach (GameObject item in prefabLibrary)
        {
            if (item.name == nameToGet)
            {
                return item;
            }
        }
        return null;
    }
    public static T GetPrefab<T>(string nameToGet) where T : class
    {
        GameObject thingToGet = null;
        foreach (GameObject item in prefabLibrary)
        {
            if (item.name == nameToGet)
            {
                thingToGet = item;
                break;
            }
        }
        // On a miss, logs every name in the library and returns default(T), which is null because
        // T is a class.
        if (thingToGet == null)
        {
            string contents = "Could not find '" + nameToGet + "' in the prefab library. Contents of library: ";
            foreach (GameObject item in prefabLibrary)
            {
                contents += item.name + " ";
            }
            Debug.LogError(contents);
            return default(T);
        }
        return thingToGet.GetComponent<T>();
    }
    public static T InstantiatePrefab<T>(string nameToGet) where T : class
    {
        GameObject thingToInstantiate = null;
        foreach (GameObject item in prefabLibrary)
        {
            if (item.name == nameToGet)
            {
                // Only the first match is cloned, and the loop stops there.
                thingToInstantiate = Instantiate(item);
                break;
            }
        }
        return thingToInstantiate.GetComponent<T>();
    }
}
