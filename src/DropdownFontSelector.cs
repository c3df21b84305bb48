/*
 * On wake, gives this object's TMP text the font found by treating its text as a language name,
 * and logs whether a font was found.
 */
using TMPro;
using UnityEngine;

public class DropdownFontSelector : MonoBehaviour
{
	private void Awake()
	{
		TMP_Text label = gameObject.GetComponent<TMP_Text>();
		if (label == null)
		{
			Debug.Log(name + ": no TMPro Text found.");
			return;
		}
		label.font = Settings.GetCurrentLanguageFontByLanguageName(label.text);
		if (label.font == null)
		{
			Debug.Log("could not find font for '" + label.text + "'!");
			return;
		}
		Debug.Log("found font for '" + label.text + "': " + label.font.name);
	}
}
