/*
 * Moves this pellet from its parent's origin at a random velocity chosen on every enable, so each
 * re-enable scatters it afresh.
 */
using UnityEngine;

public class BlastProjectilePellet : MonoBehaviour
{
	[Tooltip("How far away from the central point will the pellet move per second")]
	[SerializeField]
	private float spreadPerSecond = 1f;

	private Vector3 moveVector = Vector3.zero;

	private void OnEnable()
	{
		transform.localPosition = Vector3.zero;
		// Each axis is drawn on its own in [-spreadPerSecond, spreadPerSecond]. On a diagonal the
		// speed can reach about 1.73 times spreadPerSecond.
		float randX = Random.Range(-spreadPerSecond, spreadPerSecond);
		float randY = Random.Range(-spreadPerSecond, spreadPerSecond);
		float randZ = Random.Range(-spreadPerSecond, spreadPerSecond);
		moveVector = new Vector3(randX, randY, randZ);
	}
	
	private void Update()
	{
		transform.localPosition += moveVector * Time.deltaTime;
	}
}
