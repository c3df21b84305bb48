/*
 * Static helpers that pick a random non-null array element, destroy the game objects of a pool,
 * compare floats within a tolerance, parse HTML colours, build random colours, set a sprite found
 * by a prefix_id name, format arrays and strings, and return changed copies of a Vector3.
 * AssignRandomSprite passes ChooseRandomFromArray's pick to AssignSprite. The three-argument
 * AssignRandomColor builds on the two-argument one, which draws each channel through
 * RandomChannel. Most helpers take null arrays, strings or targets without throwing: they return a
 * fallback (false, default, white, "null", empty) or do nothing.
 */
using System;
using System.Text;
using UnityEngine;

public static class Utility {
	public static Vector2 workingVector2 = new Vector2(0f, 0f);

	public static bool ArrayContains(string[] array, string value) {
		// Array.IndexOf uses string equality, so a match must be exact and the same case. A null
		// array gives false, and a null value matches a null entry.
		return array != null && Array.IndexOf(array, value) >= 0;
	}

	// A uniformly random element, skipping null entries (arrays filled by name lookups may have gaps).
	public static T ChooseRandomFromArray<T>(T[] array) {
		if (array == null) {
			return default(T);
		}
		// Two passes: the first counts the non-null entries, the second walks to the pick-th of
		// them. The null test short-circuits before pick--, so gaps don't use up the pick: for [a,
		// null, b] and pick 1, a lowers pick to 0, null is skipped, and b is returned. For a
		// value-type T, every entry counts as non-null.
		int count = 0;
		foreach (T item in array) {
			if (item != null) {
				count++;
			}
		}
		// Integer Random.Range excludes its maximum, so pick lies in 0..count-1. With no non-null
		// entries the call is Range(0, 0), which returns 0, and the second loop then finds
		// nothing.
		int pick = UnityEngine.Random.Range(0, count);
		foreach (T item in array) {
			if (item != null && pick-- == 0) {
				return item;
			}
		}
		return default(T);
	}

	// Destroys the objects of a pool that is being replaced.
	public static void DestroyPool(Component[] pool) {
		if (pool == null) {
			return;
		}
		// Each component's whole GameObject is destroyed, not just the component. Object.Destroy
		// takes effect after the current frame's update, and the array keeps its references.
		foreach (Component item in pool) {
			if (item != null) {
				UnityEngine.Object.Destroy(item.gameObject);
			}
		}
	}

	public static bool FloatEqual(float a, float b) {
		// The tolerance is absolute, not relative: 0.3 and 0.30005 count as equal, 0.3 and 0.3002
		// do not, and NaN equals nothing.
		return Mathf.Abs(a - b) < 0.0001f;
	}

	public static Color ParseHTMLColor(string htmlColor) {
		Color result;
		// Null or unparsable input falls back to opaque white.
		if (htmlColor != null && ColorUtility.TryParseHtmlString(htmlColor, out result)) {
			return result;
		}
		return Color.white;
	}

	public static Color32 AssignRandomColor(int min, int max) {
		// R, G and B are each drawn separately in [min, max], and alpha is fully opaque.
		return new Color32(RandomChannel(min, max), RandomChannel(min, max), RandomChannel(min, max), 255);
	}

	// One random channel is set to fixedChannel, the other two are random in [min, max]: never grey.
	public static Color32 AssignRandomColor(int min, int max, int fixedChannel) {
		Color32 result = AssignRandomColor(min, max);
		// Range(0, 3) yields 0, 1 or 2, so each channel has the same chance of being overwritten.
		// The byte cast is unchecked, so a fixedChannel of 300 becomes 44.
		switch (UnityEngine.Random.Range(0, 3)) {
			case 0:
				result.r = (byte)fixedChannel;
				break;
			case 1:
				result.g = (byte)fixedChannel;
				break;
			default:
				result.b = (byte)fixedChannel;
				break;
		}
		return result;
	}

	private static byte RandomChannel(int min, int max) {
		// Adding 1 to max makes max reachable under Range's exclusive upper bound: min 100 and max
		// 200 give 100 to 200. The clamp folds values outside 0..255 onto the ends, so min -10
		// makes 0 more likely than other values.
		return (byte)Mathf.Clamp(UnityEngine.Random.Range(min, max + 1), 0, 255);
	}

	// Sets the object's sprite to the one named prefix_id.
	public static void AssignSprite(GameObject target, string id, Sprite[] sprites, string prefix) {
		if (target == null || sprites == null) {
			return;
		}
		// With prefix "ball" and id "red", the lookup is for a sprite named "ball_red"; a null id
		// gives "ball_". The first matching sprite wins. If no sprite matches, or the object has
		// no SpriteRenderer, nothing changes.
		string spriteName = prefix + "_" + id;
		foreach (Sprite sprite in sprites) {
			if (sprite != null && sprite.name == spriteName) {
				SpriteRenderer spriteRenderer = target.GetComponent<SpriteRenderer>();
				if (spriteRenderer != null) {
					spriteRenderer.sprite = sprite;
				}
				return;
			}
		}
	}

	public static void AssignRandomSprite(GameObject target, string[] ids, Sprite[] sprites, string prefix) {
		// If ids is null or holds only nulls, the chosen id is null, so the lookup is for
		// "prefix_" alone.
		AssignSprite(target, ChooseRandomFromArray(ids), sprites, prefix);
	}

	public static string DebugArray<T>(T[] array) {
		if (array == null) {
			return "null";
		}
		StringBuilder result = new StringBuilder("[");
		for (int i = 0; i < array.Length; i++) {
			if (i > 0) {
				result.Append(", ");
			}
			result.Append(array[i] == null ? "null" : array[i].ToString());
		}
		return result.Append("]").ToString();
	}

	public static string Capitalize(string text) {
		if (string.IsNullOrEmpty(text)) {
			return text;
		}
		// char.ToUpper follows the current culture. Only the first character changes, so "weapon"
		// becomes "Weapon".
		return char.ToUpper(text[0]) + text.Substring(1);
	}

	// Escapes a string for use inside a JSON string literal.
	public static string cleanForJSON(string text) {
		// Null gives an empty string. The result carries no surrounding quotes.
		if (text == null) {
			return "";
		}
		StringBuilder result = new StringBuilder(text.Length);
		foreach (char c in text) {
			switch (c) {
				case '"':
					result.Append("\\\"");
					break;
				case '\\':
					result.Append("\\\\");
					break;
				case '\n':
					result.Append("\\n");
					break;
				case '\r':
					result.Append("\\r");
					break;
				case '\t':
					result.Append("\\t");
					break;
				default:
					if (c < ' ') {
						result.Append("\\u").Append(((int)c).ToString("x4"));
					} else {
						result.Append(c);
					}
					break;
			}
		}
		return result.ToString();
	}

	public static Vector3 SetVector(this Vector3 vector, float x, float y, float z) {
		// The receiver's components are not read; the result is just (x, y, z).
		return new Vector3(x, y, z);
	}

	/// <summary>
	/// Vector3 is a struct, so these extensions work on a copy and return it. The caller must store
	/// the result, e.g. position = position.SetVectorX(0f).
	/// </summary>
	public static Vector3 SetVectorX(this Vector3 vector, float x) {
		return new Vector3(x, vector.y, vector.z);
	}

	public static Vector3 SetVectorY(this Vector3 vector, float y) {
		return new Vector3(vector.x, y, vector.z);
	}

	public static Vector3 SetVectorXY(this Vector3 vector, float x, float y) {
		return new Vector3(x, y, vector.z);
	}

	/// <summary>
	/// These add offsets instead of replacing values: (1, 2, 3).ShiftVector(1, 0, -1) gives (2, 2,
	/// 2).
	/// </summary>
	public static Vector3 ShiftVector(this Vector3 vector, float x, float y, float z) {
		return new Vector3(vector.x + x, vector.y + y, vector.z + z);
	}

	public static Vector3 ShiftVectorX(this Vector3 vector, float x) {
		return new Vector3(vector.x + x, vector.y, vector.z);
	}

	public static Vector3 ShiftVectorY(this Vector3 vector, float y) {
		return new Vector3(vector.x, vector.y + y, vector.z);
	}

	public static Vector3 ShiftVectorXY(this Vector3 vector, float x, float y) {
		return new Vector3(vector.x + x, vector.y + y, vector.z);
	}
}
