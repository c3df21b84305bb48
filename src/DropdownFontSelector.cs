using TMPro;
using UnityEngine;

public class DropdownFontSelector : MonoBehaviour
{
	private void Awake()
	{
		TMPro.TMP_Text label = base.gameObject.GetComponent<TMP_Text>();
		if (label == null)
		{
			Debug.Log(base.name + ": no TMPro Text found.");
			return;
		}
		label.font = Settings.GetCurrentLanguageFontByLanguageName(label.text);
		if (label.font == null)
		{
			Debug.Log("could not find font for '" + label.text + "'!");
			return;
		}
		Debug.Log(string.Concat(new string[]
		{
			"found font for '",
			label.text,
			"': ",
			label.font.name
		}));
	}
}
