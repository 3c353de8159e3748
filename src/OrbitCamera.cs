using UnityEngine;

public class OrbitCamera : MonoBehaviour
{
	public GameObject target;
	public float speedMod = 0.2f;
	private Vector3 point;

	void Start()
	{
		// The target position is read only once, so later target movement is ignored.
		point = target.transform.position; //get target's coordinates
		transform.LookAt(point);            //makes the camera look to it
	}

	void Update()
	{
		// Turns 10 * speedMod degrees per second around world up: the default 0.2 gives 2 °/s, a
		// full orbit in 180 s.
		transform.RotateAround(point, new Vector3(0.0f, 1.0f, 0.0f), 10 * Time.deltaTime * speedMod);
		//makes the camera rotate around "point" coordinates
	}
}
