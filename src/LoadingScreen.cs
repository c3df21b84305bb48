/*
 * Animates a loading bar toward the value given to UpdateProgress, raising a child sprite mask and
 * showing a whole percentage. At full progress it hides the mask and slides away, deactivating
 * itself once below y -50.
 */
using UnityEngine;
using TMPro;

public class LoadingScreen : MonoBehaviour
{

	TextMeshPro progressText;
	SpriteMask progressMask;
	float progressSpeed = 0.06f;
	float progressAcceleration = 1000;
	float currentProgress = 0;
	float targetProgress =0;
	float dismissPosition = 0;
	void Start ()
	{
		progressMask = GetComponentInChildren <SpriteMask> ();
		progressText = GetComponentInChildren <TextMeshPro> ();
	}
	

	void Update ()
	{
		//force complete if greater than .999
		if (targetProgress > 0.999f)
		{
			targetProgress = 1;
		}

		//if done, slide self up
		if (currentProgress >= 1)
		{
			// The first frame at full progress swaps the 1000 sentinel for 0.35; losing 0.04 per
			// frame, the screen rises, then falls.
			if (progressAcceleration > 500)
			{
				progressMask.gameObject.SetActive(false);
				progressAcceleration = 0.35f;


			}
			dismissPosition += progressAcceleration;
			progressAcceleration -= 0.04f;
			transform.position = Utility.SetVectorY (transform.position, dismissPosition);
		}

		//increment percent counter
		if (currentProgress < targetProgress)
		{
			// Closes 6% of the remaining gap plus 0.0025 each frame, so 0 toward 1 gives 0.0625,
			// and is then clamped to the target.
			currentProgress = currentProgress + (targetProgress - currentProgress) * progressSpeed + 0.0025f;
		}
		if (currentProgress > targetProgress)
		{
			currentProgress = targetProgress;
		}
		//change mask value if needed
		progressMask.transform.position = Utility.SetVectorY (progressMask.transform.position, currentProgress * 2.3f);
		
		//the setting of the text is done here
		progressText.text = Mathf.FloorToInt (currentProgress * 100) + "%";

		//deactivation
		if (transform.position.y < -50)
		{
			gameObject.SetActive (false);
		}
	}

	public void Initialize ()
	{

	}

	public void UpdateProgress (float newProgress)
	{
		targetProgress = newProgress;
	}

}
