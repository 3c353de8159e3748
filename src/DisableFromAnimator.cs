/*
 * Deactivates this component's whole GameObject when DisableGO is called.
 */
using UnityEngine;

public class DisableFromAnimator : MonoBehaviour
{
    public void DisableGO()
	{
		gameObject.SetActive(false);
	}
}
