/*
 * Main builds the scene before Host.Run starts, so the player loop, read from standard input and
 * written to standard output, finds every object in place. CreateScene makes five orthographic
 * cameras; the first is tagged MainCamera and carries the Main component. It then adds a debug
 * text canvas, a loading screen with its progress mask and text, and an event system.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The start: builds what the game's Unity scene held, then runs the player loop on typed commands
/// (see UnityEngine.Host).
/// </summary>
public static class Program
{
    public static void Main()
    {
        CreateScene();
        Host.Run(Console.In, Console.Out);
    }

    /// <summary>Creates the scene objects, in the scene's order. Tests call it after PlayerLoop.ResetWorld().</summary>
    public static void CreateScene()
    {
        Camera mainCamera = CreateCamera("Main Camera");
        mainCamera.gameObject.tag = "MainCamera";
        // Four more cameras, named Camera 1 to Camera 4.
        for (int i = 1; i < 5; i++)
        {
            CreateCamera("Camera " + i);
        }
        // Main goes on the tagged camera once the other four exist.
        mainCamera.gameObject.AddComponent<global::Main>();

        GameObject debugText = new GameObject("debugText");
        debugText.AddComponent<RectTransform>();
        debugText.AddComponent<Canvas>();
        GameObject debugTextChild = new GameObject("Text");
        debugTextChild.AddComponent<RectTransform>();
        // False keeps the child's local position instead of its world position.
        debugTextChild.transform.SetParent(debugText.transform, false);
        debugTextChild.AddComponent<TextMeshProUGUI>();

        GameObject loadingScreen = new GameObject("loadingScreen");
        loadingScreen.AddComponent<LoadingScreen>();
        GameObject progressMask = new GameObject("progressMask");
        progressMask.transform.SetParent(loadingScreen.transform, false);
        progressMask.AddComponent<SpriteMask>();
        GameObject progressText = new GameObject("progressText");
        progressText.transform.SetParent(loadingScreen.transform, false);
        progressText.AddComponent<TextMeshPro>();

        // Last object created, after the UI it serves.
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    private static Camera CreateCamera(string name)
    {
        GameObject cameraObject = new GameObject(name);
        // Each camera sits 10 units back from the z 0 plane.
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        return camera;
    }
}
