using TMPro;
using UnityEngine;

public class DropdownFontSelector : MonoBehaviour
{
	private void Awake()
	{
		TMPro.TMP_Text component = base.gameObject.GetComponent<TMP_Text>();
		if (component == null)
		{
			Debug.Log(base.name + ": no TMPro Text found.");
			return;
		}
		component.font = Settings.GetCurrentLanguageFontByLanguageName(component.text);
		if (component.font == null)
		{
			Debug.Log("could not find font for '" + component.text + "'!");
			return;
		}
		Debug.Log(string.Concat(new string[]
		{
			"found font for '",
			component.text,
			"': ",
			component.font.name
		}));
	}
}
