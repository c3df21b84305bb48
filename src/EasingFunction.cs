/// <summary>
/// Cubic ease-in-out: value 0 to 1 maps start to end, slow at both ends.
/// </summary>
public static class EasingFunction {
	public static float EaseInOutCubic(float start, float end, float value) {
		value /= 0.5f;
		end -= start;
		if (value < 1f) {
			return end * 0.5f * value * value * value + start;
		}
		value -= 2f;
		return end * 0.5f * (value * value * value + 2f) + start;
	}
}
