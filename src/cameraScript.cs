/*
 * Makes the camera follow a target at a fixed offset, easing toward it with SmoothDamp on each
 * physics step. It can add a vertical sine bob and a timed random shake. CameraShake arms the
 * shake, and FixedUpdate runs the shake down and disarms it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class cameraScript : MonoBehaviour 
{
	/// <summary>
	/// Offset from the target's position that the camera aims for.
	/// </summary>
	public Vector3 cameraPosition;
	Vector3 targetPosition;
	Vector3 desiredPosition;
	Vector3 velocity = Vector3.zero;
	public GameObject cameraTarget;

	[Header("Camera Variables")]
	public float dampTime = 0.2f;

	[Header("Camera Float Effect")] 
	public bool cameraFloatEffect;
	[Tooltip("How often should the cameras float effect change directions")]
	public float directionChange;
	[Tooltip("Amplitude of the waves or in laymens terms how far the camera will travel for the float effect")]
	public float amplitude;
	[Header("Camera Shake Effect")] 
	public bool triggerShake;
	public float shakeDuration;
	public float shakeIntensity;
	
	[Header("Camera Fade Effect")]
	public bool cameraFading;
	
	// Use this for initialization
	void Start () 
	{
		if (cameraTarget == null)
		{
			Debug.Log("Camera has no default target");
		}
		if (cameraTarget != null)
		{
			// Snaps straight to the offset at start, so the damping does not slide the camera in
			// from its scene position.
			transform.position = cameraTarget.transform.position + cameraPosition;
		}
		
	}
	
	void FixedUpdate () 
	{

		if (cameraTarget != null)
		{
			targetPosition = cameraTarget.transform.position;

			desiredPosition = new Vector3(targetPosition.x + cameraPosition.x,
				targetPosition.y + cameraPosition.y,
				targetPosition.z + cameraPosition.z);

			if (cameraFloatEffect)
			{
				// The period is 2 / directionChange seconds. With directionChange 1, the camera
				// reverses direction every second, reaching up to amplitude above and below the
				// offset.
				desiredPosition.y += (Mathf.Sin(Time.fixedTime * Mathf.PI * directionChange) * amplitude);
			}

			// velocity is carried between steps, which SmoothDamp needs to ease smoothly. dampTime
			// is roughly how long it takes to reach the target.
			transform.position = Vector3.SmoothDamp(transform.position, desiredPosition, ref velocity, dampTime);

		}


		if (triggerShake)
		{
			if (shakeDuration > 0)
			{
				shakeDuration -= Time.deltaTime;
				// The jitter is added after damping and only on x and y, so the next step's
				// SmoothDamp pulls the camera back. In FixedUpdate, Time.deltaTime is the fixed
				// step.
				transform.position += new Vector3(Random.Range(-shakeIntensity, shakeIntensity), 
					Random.Range(-shakeIntensity, shakeIntensity), 
					0);
			}
			else if (shakeDuration <= 0)
			{
				triggerShake = false;
			}

		}
	}

	/// <summary>
	/// Overwrites any shake in progress with the new duration and intensity.
	/// </summary>
	public void CameraShake(float duration, float intensity)
	{
		shakeDuration = duration;
		shakeIntensity = intensity;
		triggerShake = true;
	}
	
}
