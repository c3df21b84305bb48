/*
 * Pooled floating numbers. Initialize builds inactive copies of the NumberCounter prefab, and each
 * copy caches its DigitCounter children. SetText rounds a value and shows one character per child,
 * centred on a target. Each counter deactivates itself in Update once every digit has gone
 * inactive, which leaves it free for reuse.
 */
using System.Globalization;
using UnityEngine;

public class NumberCounter : MonoBehaviour {
	public static NumberCounter[] pool = null;
	private static readonly float digitSpacing = 0.3f;
	private static readonly float digitHeight = 0.5f;
	// One DigitCounter per character (children of the prefab)
	private DigitCounter[] digits = null;

	public static void Initialize(int newSize) {
		// Replaces any earlier pool; new copies are parked at y -20 and disabled.
		Utility.DestroyPool(pool);
		NumberCounter source = PrefabManager.GetPrefab<NumberCounter>("NumberCounter");
		NumberCounter[] initializedPool = new NumberCounter[newSize];
		for(int i = 0; i < newSize; i++) {
			initializedPool[i] = Instantiate(source, new Vector3(0f, -20f, 0f), Quaternion.identity);
			// True includes inactive children, so digits hidden in the prefab are still found.
			initializedPool[i].digits = initializedPool[i].GetComponentsInChildren<DigitCounter>(true);
			foreach(DigitCounter digit in initializedPool[i].digits) {
				digit.Initialize();
			}
			initializedPool[i].gameObject.SetActive(false);
		}
		pool = initializedPool;
	}

	public void SetText(Transform targetTransform, float value, string style, Color baseColor, Color flashColor) {
		// Rounds and formats invariantly, so 12.6 becomes "13" with no group separators, and a
		// negative value keeps its minus sign as one character.
		string text = ((long)Mathf.Round(value)).ToString(CultureInfo.InvariantCulture);
		// Characters past the number of digit children are not shown.
		int characters = Mathf.Min(text.Length, digits.Length);
		gameObject.SetActive(true);
		transform.position = targetTransform.position;
		for(int i = 0; i < digits.Length; i++) {
			if(i >= characters) {
				digits[i].gameObject.SetActive(false);
				continue;
			}
			// Centres the characters on the target: with 3 characters the offsets are -0.3, 0 and
			// 0.3.
			digits[i].SetXOffset((i - (characters - 1) / 2f) * digitSpacing);
			digits[i].StartDisplay(text[i].ToString(), targetTransform, digitHeight, style, baseColor, flashColor);
			digits[i].SetOrder();
			// Later digits linger a little longer, so the number fades from left to right
			digits[i].AdjustTTL(i * 0.05f);
		}
	}

	private void Update() {
		foreach(DigitCounter digit in digits) {
			// Any digit still showing keeps the whole counter alive.
			if(digit.gameObject.activeSelf) {
				return;
			}
		}
		gameObject.SetActive(false);
	}
}
