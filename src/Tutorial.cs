/*
 * Two shared static slots: one asset bundle and an array of game objects.
 */
using UnityEngine;

public static class Tutorial {
	public static AssetBundle tutorialBundle;
	public static GameObject[] tutorialObjects;
}
