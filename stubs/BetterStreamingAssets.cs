// Stand-in for the BetterStreamingAssets plug-in (Unity is not available here): plain files under Application.streamingAssetsPath.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class BetterStreamingAssets
{
    public static string Root => Application.streamingAssetsPath;

    public static void Initialize() { }

    static string Full(string path) => Path.Combine(Root, path.TrimStart('/', '\\'));

    // Paths relative to the streaming assets root, '/'-separated, without a leading slash.
    public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
    {
        string dir = Full(path);
        if (!Directory.Exists(dir)) return new string[0];
        return Directory.GetFiles(dir, searchPattern, searchOption)
            .Select(f => Path.GetRelativePath(Root, f).Replace('\\', '/'))
            .OrderBy(f => f, StringComparer.Ordinal).ToArray();
    }

    public static byte[] ReadAllBytes(string path) => File.ReadAllBytes(Full(path));
}
