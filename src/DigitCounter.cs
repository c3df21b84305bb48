/*
 * Shows one floating character of text above a target transform. Initialize runs once to fetch the
 * text, set the font and scale, and hide the object. StartDisplay positions and colours it, sets
 * motion and lifetime for the "bounce" style, and activates it. Update then toggles between two
 * colours while game time runs. It also spins the text in, drifts it vertically with decay, and
 * counts down its lifetime, shrinking it in the final second and deactivating it at zero. A ttl of
 * exactly -1 never expires.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DigitCounter : MonoBehaviour
{
	private static float scaleModifier = 0.5f;

	private static int nextLayerOrder = -8675309;

	private float ttl;

	private string style;

	private TextMeshPro textObject;

	private Color baseColor;

	private Color flashColor;

	private float flashDelay;

	private float flashCountdown;

	private bool flashOn;

	private float verticalDrift;

	private float xOffset;

	private float yRotate;

	private void Update()
	{
		if (Time.timeScale > 0f)
		{
			this.flashCountdown -= Time.deltaTime;
			if (this.flashCountdown < 0f)
			{
				// The overshoot carries into the next interval: with a 0.05 delay and a countdown
				// of -0.01, the next countdown is 0.04.
				this.flashCountdown = this.flashDelay + this.flashCountdown;
				this.flashOn = !this.flashOn;
				if (this.flashOn)
				{
					this.textObject.color = this.flashColor;
				}
				else
				{
					this.textObject.color = this.baseColor;
				}
			}
		}
		if (this.yRotate > 0f && Settings.screenshake > 0.5f)
		{
			// Each frame removes 85% of the remaining angle, capped at 900° per second. At 450°
			// and a deltaTime of 0.016, the cap of 14.4° applies until the angle falls below about
			// 17°.
			this.yRotate -= Mathf.Clamp(this.yRotate * 0.85f, 0f, 900f * Time.deltaTime);
			this.textObject.transform.rotation = Quaternion.Euler(0f, this.yRotate, 0f);
		}
		if (!Utility.FloatEqual(this.verticalDrift, 0f))
		{
			this.gameObject.transform.position = Utility.ShiftVectorY(this.gameObject.transform.position, this.verticalDrift * Time.deltaTime * 50f);
			// Drift shrinks 7% per frame and snaps to zero below 0.003, so the FloatEqual check
			// then skips movement.
			this.verticalDrift *= 0.93f;
			if (Mathf.Abs(this.verticalDrift) < 0.003)
			{
				this.verticalDrift = 0f;
			}
		}
		if (!Utility.FloatEqual(this.ttl, -1f))
		{
			this.ttl -= Time.deltaTime;
			if (this.ttl <= 0f)
			{
				this.gameObject.SetActive(false);
				return;
			}
			if (this.ttl < 1f)
			{
				// Scale drops by 17% every frame once less than one second remains.
				this.gameObject.transform.localScale = Utility.SetVectorXY(this.gameObject.transform.localScale, 0.83f * this.gameObject.transform.localScale.x, 0.83f * this.gameObject.transform.localScale.y);
			}
		}
	}

	public void SetOrder()
	{
		// The static counter is shared by all instances, so each call draws above the ones before
		// it.
		this.textObject.renderer.sortingOrder = DigitCounter.nextLayerOrder;
		DigitCounter.nextLayerOrder++;
	}

	public void Initialize()
	{
		this.textObject = this.gameObject.GetComponent<TextMeshPro>();
		this.textObject.font = GameUI.mainFont;
		this.baseColor = new Color(0f, 1f, 0f);
		this.flashColor = new Color(0.9f, 1f, 0.9f);
		this.flashOn = false;
		this.verticalDrift = 0f;
		this.xOffset = 0f;
		this.gameObject.transform.localScale = Vector3.one * DigitCounter.scaleModifier;
		this.gameObject.SetActive(value: false);
	}

	public void AdjustTTL(float deltaTTL)
	{
		this.ttl += deltaTTL;
	}

	public void AdjustVerticalDrift(float deltaDrift)
	{
		this.verticalDrift += deltaDrift;
	}

	public void StartDisplay(string newCharacter, Transform targetTransform)
	{
		// This uses a yOffset of 1, the "bounce" style, and the same green and pale colours set in
		// Initialize.
		this.StartDisplay(newCharacter, targetTransform, 1f, "bounce", new Color(0f, 1f, 0f), new Color(0.9f, 1f, 0.9f));
	}

	public void SetXOffset(float newXOffset)
	{
		this.xOffset = newXOffset;
	}

	public void StartDisplay(string newCharacter, Transform targetTransform, float yOffset, string newStyle, Color newBaseColor, Color newFlashColor)
	{
		this.textObject.text = newCharacter;
		// Call SetXOffset before this for the offset to apply. The z position is copied from the
		// target.
		this.gameObject.transform.position = Utility.SetVector(this.gameObject.transform.position, targetTransform.position.x + this.xOffset, targetTransform.position.y + yOffset, targetTransform.position.z);
		this.yRotate = 450f;
		this.baseColor = newBaseColor;
		this.flashColor = newFlashColor;
		this.textObject.color = this.baseColor;
		this.style = newStyle;
		// Other styles keep the scale, drift, ttl and flash timing left from an earlier display.
		if (this.style == "bounce")
		{
			this.gameObject.transform.localScale = Vector3.one * DigitCounter.scaleModifier;
			this.verticalDrift = 0.05f;
			this.ttl = 2f;
			this.flashDelay = 0.05f;
			this.flashCountdown = 0.1f;
		}
		this.gameObject.SetActive(true);
	}
}
